namespace Fenvirex.Office.Powerpoint2013.Properties
{
    /// <summary>
    /// The ribbon's images: the PNG files of src\Resources, embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        internal static System.Drawing.Bitmap fenvirex_logo
        {
            get { return GetBitmap("fenvirex_logo.png"); }
        }

        internal static System.Drawing.Bitmap reload_icon_iv
        {
            get { return GetBitmap("reload_icon_iv.png"); }
        }

        internal static System.Drawing.Bitmap Update
        {
            get { return GetBitmap("Update.png"); }
        }

        private static System.Drawing.Bitmap GetBitmap(string name)
        {
            // The stream stays open: a bitmap reads from its stream for as long as it lives.
            return new System.Drawing.Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Fenvirex.Office.Powerpoint2013.Resources." + name));
        }
    }
}
