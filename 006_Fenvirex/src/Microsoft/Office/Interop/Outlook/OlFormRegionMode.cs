namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public enum OlFormRegionMode
    {
        /// <summary>
        /// Read is zero, so a default value means read mode.
        /// </summary>
        olFormRegionCompose = 1,
        olFormRegionPreview = 2,
        olFormRegionRead = 0
    }
}
