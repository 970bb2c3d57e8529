// Stand-in (stubs/Outlook): plain declaration of an Outlook interop type that the add-in uses and
// 006 does not embed itself. It is compiled into the add-in beside 006's own embedded interop types,
// as an add-in embeds the interop types it uses; the stand-in Outlook (stubs/Outlook/Host) implements it.
namespace Microsoft.Office.Interop.Outlook
{
    public interface PropertyAccessor
    {
        // Outlook hands property values back as dynamic: a PT_LONG arrives as an int and converts as one.
        dynamic GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }
}
