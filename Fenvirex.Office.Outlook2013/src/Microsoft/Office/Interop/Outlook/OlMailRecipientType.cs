/*
 * Recipient role codes; zero, the default, is originator rather than To.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public enum OlMailRecipientType
    {
        olBCC = 3,
        olCC = 2,
        olOriginator = 0,
        olTo = 1
    }
}
