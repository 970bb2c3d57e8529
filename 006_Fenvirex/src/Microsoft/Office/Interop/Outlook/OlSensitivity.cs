namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlSensitivity")]
    public enum OlSensitivity
    {
        /// <summary>
        /// Normal is zero; the remaining values rise from personal to confidential.
        /// </summary>
        olConfidential = 3,
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2
    }
}
