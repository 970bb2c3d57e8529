/*
 * User property type codes, written as a mix of hex and decimal literals; the values are sparse,
 * so an arbitrary integer may not map to any named member.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    public enum OlUserPropertyType
    {
        olCombination = 0x13,
        olCurrency = 14,
        olDateTime = 5,
        olDuration = 7,
        olEnumeration = 0x15,
        olFormula = 0x12,
        olInteger = 20,
        olKeywords = 11,
        olNumber = 3,
        olOutlookInternal = 0,
        olPercent = 12,
        olSmartFrom = 0x16,
        olText = 1,
        olYesNo = 6
    }
}
