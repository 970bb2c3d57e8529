/*
 * Address entry display codes; explicit values matter because the declaration order is not
 * numeric.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public enum OlDisplayType
    {
        olAgent = 3,
        olDistList = 1,
        olForum = 2,
        olOrganization = 4,
        olPrivateDistList = 5,
        olRemoteUser = 6,
        olUser = 0
    }
}
