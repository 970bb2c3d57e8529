// Stand-in for Office's Microsoft.Office.Core.RibbonControlSize, for the Excel add-in only: the
// Outlook and PowerPoint add-ins embed their own copy of it.
namespace Microsoft.Office.Core
{
    public enum RibbonControlSize
    {
        RibbonControlSizeRegular,
        RibbonControlSizeLarge,
    }
}
