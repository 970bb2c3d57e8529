namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public enum OlFormRegionSize
    {
        /// <summary>
        /// Separate is zero and is therefore the default value.
        /// </summary>
        olFormRegionTypeAdjoining = 1,
        olFormRegionTypeSeparate = 0
    }
}
