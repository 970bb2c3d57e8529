// Stand-in (stubs/Outlook): plain declaration of an Outlook interop type that the add-in uses and
// 006 does not embed itself. It is compiled into the add-in beside 006's own embedded interop types,
// as an add-in embeds the interop types it uses; the stand-in Outlook (stubs/Outlook/Host) implements it.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeRemoteUserAddressEntry = 5,
        olSmtpAddressEntry = 30
    }

    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlDefaultFolders
    {
        olFolderSentMail = 5
    }
}
