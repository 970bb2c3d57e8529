namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlImportance")]
    public enum OlImportance
    {
        /// <summary>
        /// Normal is 1, not 0; a zeroed value means low importance.
        /// </summary>
        olImportanceHigh = 2,
        olImportanceLow = 0,
        olImportanceNormal = 1
    }
}
