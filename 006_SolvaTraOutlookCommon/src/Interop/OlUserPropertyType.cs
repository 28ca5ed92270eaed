/*
 * Types of user-defined properties, numbered as in the mail client, for calls that take such a
 * type; gaps are undeclared values.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlUserPropertyType
    {
        olOutlookInternal = 0,
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olDuration = 7,
        olKeywords = 11,
        olPercent = 12,
        olCurrency = 14,
        olFormula = 18,
        olCombination = 19,
        olInteger = 20,
        olEnumeration = 21
    }
}
