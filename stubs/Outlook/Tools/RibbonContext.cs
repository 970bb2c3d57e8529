// Stand-in (stubs/Outlook/Tools) for the member of VSTO's RibbonCollectionBase that only Outlook's
// ribbon collection uses (stubs/VSTO lacks it): the ribbons of one Outlook window. The stand-in
// Outlook has one set of ribbons for all its windows, so that is the add-in's own collection.
// It is an extension in the global namespace so that the generated ribbon code, which names no
// namespace, finds it as it finds the VSTO member.
using Microsoft.Office.Tools.Ribbon;

public static class OutlookRibbonCollectionExtensions
{
    public static T GetRibbonContextCollection<T>(this RibbonCollectionBase ribbons, object context)
        where T : RibbonCollectionBase
    {
        return (T)ribbons;
    }
}
