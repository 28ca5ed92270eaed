// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Runtime.InteropServices;

namespace SolvatraRedLib
{
    /// <summary>
    /// Matches a row whose string property ulPropTag equals, contains or starts with lpProp
    /// (ulFuzzyLevel), ignoring case.
    /// </summary>
    public sealed class RestrictionContent : Restriction
    {
        internal RestrictionContent()
        {
        }

        public ContentFuzzyLevel ulFuzzyLevel { get; set; }

        public int ulPropTag { get; set; }

        public object lpProp { get; set; }

        internal override bool Matches(IPropertySource row)
        {
            string value;
            try
            {
                value = row.GetProperty(PropertyKey.Parse(ulPropTag)) as string;
            }
            catch (COMException)
            {
                return false;
            }
            var wanted = lpProp as string;
            if (value == null || wanted == null)
            {
                return false;
            }
            switch (ulFuzzyLevel)
            {
                case ContentFuzzyLevel.FL_SUBSTRING:
                    return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
                case ContentFuzzyLevel.FL_PREFIX:
                    return value.StartsWith(wanted, StringComparison.OrdinalIgnoreCase);
                default:
                    return value.Equals(wanted, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
