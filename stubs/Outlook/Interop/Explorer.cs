// Stand-in (stubs/Outlook): plain declaration of an Outlook interop type that the add-in uses and
// 006 does not embed itself. It is compiled into the add-in beside 006's own embedded interop types,
// as an add-in embeds the interop types it uses; the stand-in Outlook (stubs/Outlook/Host) implements it.
namespace Microsoft.Office.Interop.Outlook
{
    public interface Explorer
    {
        Selection Selection { get; }
        object ActiveInlineResponse { get; }
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface Selection
    {
        int Count { get; }
        object this[object Index] { get; }
    }
}
