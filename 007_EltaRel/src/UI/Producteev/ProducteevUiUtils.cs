/*
 * Turns task permission flags, priorities, view filter, sort and sort-order values, and the raw
 * day strings of repeat rules into display strings taken from OStrings and GStrings, and holds RGB
 * colours used by the task views. Every method is a stateless lookup, so they can be called in any
 * order and from anywhere. Two failure styles coexist: the enum and priority lookups throw
 * ArgumentOutOfRangeException for a value they do not list, while the permission and repeat-value
 * lookups return null, so a caller has to handle each style where it uses it.
 */
using System;
using System.Drawing;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Producteev
{
    /// <summary>
    /// Static helpers with no instance state; apart from the colour fields, nothing here is stored
    /// between calls.
    /// </summary>
    internal static class ProducteevUiUtils
    {
        /// <summary>
        /// Shared colours are built once from fixed RGB components when the class is first used, so
        /// every control that reads them gets the same Color value.
        /// </summary>
        public static readonly Color ForeColor = Color.FromArgb(102, 102, 102);
        public static readonly Color GreenColor = Color.FromArgb(92, 167, 124);
        public static readonly Color DarkGreenColor = Color.FromArgb(75, 150, 107);
        public static Color DarkDarkGreenColor = Color.FromArgb(78, 142, 106);
        public static readonly Color GrayColor = Color.FromArgb(230, 230, 230); // e6e6e6
        public static readonly Color LightGrayColor = Color.FromArgb(238, 238, 238); //eeeeee
        public static readonly Color LightLightGrayColor = Color.FromArgb(248, 248, 248); //f8f8f8
        public static readonly Color RedColor = Color.FromArgb(228, 69, 69);
        public static readonly Color HighlightColor = Color.FromArgb(234, 249, 226); //eaf9e2

        /// <summary>
        /// Returns the message to show when the permission set lacks the one permission being
        /// checked, or null when nothing blocks the action; callers can treat a null result as
        /// "allowed".
        /// </summary>
        public static string CheckPermissionAllowed(ProducteevTaskPermissions permissions, ProducteevTaskPermissions check)
        {
            string missingPermissionMessage = null;
            // Whether the flag counts as present is decided by EnumHelper.IsFlagSet. When it
            // reports the flag as set, the switch is skipped and the result stays null.
            if (!EnumHelper.IsFlagSet(permissions, check))
            {
                // The switch compares the whole value of check, so it only matches when check is
                // exactly one listed permission. A combination such as EditTitle together with
                // EditStatus matches no case, so a missing combined permission also yields null.
                switch (check)
                {
                    case ProducteevTaskPermissions.EditTitle:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditTitle;
                        break;
                    case ProducteevTaskPermissions.EditDeadline:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditDeadline;
                        break;
                    case ProducteevTaskPermissions.EditAssignees:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditAssignees;
                        break;
                    case ProducteevTaskPermissions.EditFollowers:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditFollowers;
                        break;
                    case ProducteevTaskPermissions.AddNotes:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_AddNotes;
                        break;
                    case ProducteevTaskPermissions.EditLabels:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditLabels;
                        break;
                    case ProducteevTaskPermissions.EditSubtasks:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditSubtasks;
                        break;
                    case ProducteevTaskPermissions.EditStatus:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditStatus;
                        break;
                    case ProducteevTaskPermissions.EditPriority:
                        missingPermissionMessage = OStrings.O_Producteev_MissingPermissionsMsg_EditPriority;
                        break;
                }
            }
            // Null here covers three cases: the permission is present, check is a flag this switch
            // does not list, or check combines several flags.
            return missingPermissionMessage;
        }


        /// <summary>
        /// Accepts priorities 0 to 5 only and returns the matching display string; for example 3
        /// gives O_ProducteevView_Priority3.
        /// </summary>
        public static string GetPriorityName(int priority)
        {
            switch (priority)
            {
                case 0:
                    return OStrings.O_ProducteevView_Priority0;
                case 1:
                    return OStrings.O_ProducteevView_Priority1;
                case 2:
                    return OStrings.O_ProducteevView_Priority2;
                case 3:
                    return OStrings.O_ProducteevView_Priority3;
                case 4:
                    return OStrings.O_ProducteevView_Priority4;
                case 5:
                    return OStrings.O_ProducteevView_Priority5;
                default:
                    // Any other number, such as -1 or 6, throws rather than returning a fallback,
                    // so callers must keep stored priorities within 0 to 5.
                    throw new ArgumentOutOfRangeException("priority", priority, "Unknow priority value");
            }
        }

        /// <summary>
        /// Gives the display text for a view filter. Each listed value maps to exactly one string.
        /// </summary>
        public static string GetFilterText(ProducteevViewAlias alias)
        {
            switch (alias)
            {
                case ProducteevViewAlias.AssignedToMe:
                    return OStrings.O_ProducteevView_FilterAssignedToMe;
                case ProducteevViewAlias.CreatedByMe:
                    return OStrings.O_ProducteevView_FilterCreatedByMe;
                case ProducteevViewAlias.All:
                    return OStrings.O_ProducteevView_FilterAll;
                case ProducteevViewAlias.Active:
                    return OStrings.O_ProducteevView_FilterActive;
                case ProducteevViewAlias.Completed:
                    return OStrings.O_ProducteevView_FilterCompleted;
                case ProducteevViewAlias.Starred:
                    return OStrings.O_ProducteevView_FilterStarred;
                case ProducteevViewAlias.Late:
                    return OStrings.O_ProducteevView_FilterLate;
                case ProducteevViewAlias.DueToday:
                    return OStrings.O_ProducteevView_FilterDueToday;
                case ProducteevViewAlias.DueThisWeek:
                    return OStrings.O_ProducteevView_FilterDueThisWeek;
                case ProducteevViewAlias.WithFilesAttached:
                    return OStrings.O_ProducteevView_FilterWithFilesAttached;
                default:
                    // A value outside the listed cases, for example an integer cast to the enum,
                    // throws ArgumentOutOfRangeException instead of returning null.
                    throw new ArgumentOutOfRangeException("alias", alias, "Unknown Alias value");
            }
        }

        /// <summary>
        /// Gives the display text for the field a view is sorted by, throwing for any value not
        /// listed below.
        /// </summary>
        public static string GetSortText(ProducteevViewSort sort)
        {
            switch (sort)
            {
                case ProducteevViewSort.SortCreationDate:
                    return OStrings.O_ProducteevView_SortCreationDate;
                case ProducteevViewSort.SortLastChanged:
                    return OStrings.O_ProducteevView_SortLastChanged;
                case ProducteevViewSort.SortProject:
                    return OStrings.O_ProducteevView_SortProject;
                case ProducteevViewSort.SortDeadline:
                    return OStrings.O_ProducteevView_SortDeadline;
                case ProducteevViewSort.SortPriority:
                    return OStrings.O_ProducteevView_SortPriority;
                case ProducteevViewSort.SortStatus:
                    return OStrings.O_ProducteevView_SortStatus;
                case ProducteevViewSort.SortTitle:
                    return OStrings.O_ProducteevView_SortTitle;
                case ProducteevViewSort.SortCreator:
                    return OStrings.O_ProducteevView_SortCreator;
                default:
                    throw new ArgumentOutOfRangeException("sort", sort, "Unknown sort value");
            }
        }

        /// <summary>
        /// Only Asc and Desc have text. Any other value throws, so a caller that builds labels in a
        /// loop stops at the first unknown value.
        /// </summary>
        public static string GetSortOrderText(ProducteevViewSortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case ProducteevViewSortOrder.Asc:
                    return OStrings.O_ProducteevView_SortOrderAsc;
                case ProducteevViewSortOrder.Desc:
                    return OStrings.O_ProducteevView_SortOrderDesc;
                default:
                    throw new ArgumentOutOfRangeException("sortOrder", sortOrder, "Unknown sort order value");
            }
        }

        /// <summary>
        /// Reads a weekday number from the text of a repeat rule, with 1 meaning Monday through 7
        /// meaning Sunday, and returns its display name or null.
        /// </summary>
        public static string GetDayOfWeek(string repeatValue)
        {
            string dayOfWeek = null;
            int value;
            // int.TryParse returns false for null, empty or non-numeric text, so those inputs give
            // null rather than an exception. With the default integer style, surrounding spaces
            // and a leading sign are accepted, so " +2" parses to 2 and yields Tuesday.
            if (int.TryParse(repeatValue, out value))
            {
                // Numbers that parse but fall outside 1 to 7, such as 0 or 8, match no case and
                // leave the result null.
                switch (value)
                {
                    case 1:
                        dayOfWeek = GStrings.DayOfWeek_Monday;
                        break;
                    case 2:
                        dayOfWeek = GStrings.DayOfWeek_Tuesday;
                        break;
                    case 3:
                        dayOfWeek = GStrings.DayOfWeek_Wednesday;
                        break;
                    case 4:
                        dayOfWeek = GStrings.DayOfWeek_Thursday;
                        break;
                    case 5:
                        dayOfWeek = GStrings.DayOfWeek_Friday;
                        break;
                    case 6:
                        dayOfWeek = GStrings.DayOfWeek_Saturday;
                        break;
                    case 7:
                        dayOfWeek = GStrings.DayOfWeek_Sunday;
                        break;
                }
            }
            return dayOfWeek;
        }

        /// <summary>
        /// Turns the day-of-month text of a repeat rule into a display string: "L" means the last
        /// day, and 1 to 28 give ordinal names. Any other input gives null.
        /// </summary>
        public static string GetDayOfMonth(string repeatValue)
        {
            string dayOfMonth = null;
            // The comparison ignores case, so both "L" and "l" select the last-day text. It is
            // made on repeatValue itself, so a null argument throws NullReferenceException here
            // before any parsing happens, unlike GetDayOfWeek.
            if (repeatValue.Equals("L", StringComparison.OrdinalIgnoreCase))
            {
                dayOfMonth = OStrings.P_DayOfMonth_LastDay;
            }
            else
            {
                int value;
                // This path handles only text other than "L"; unparsable text such as "X" leaves
                // the result null.
                if (int.TryParse(repeatValue, out value))
                {
                    // Only 1 to 28 are listed, so "29", "30" and "31" parse but return null, as do
                    // 0 and negative numbers. For example "21" gives DayOfMonth_21st.
                    switch (value)
                    {
                        case 1:
                            dayOfMonth = GStrings.DayOfMonth_1st;
                            break;
                        case 2:
                            dayOfMonth = GStrings.DayOfMonth_2nd;
                            break;
                        case 3:
                            dayOfMonth = GStrings.DayOfMonth_3rd;
                            break;
                        case 4:
                            dayOfMonth = GStrings.DayOfMonth_4th;
                            break;
                        case 5:
                            dayOfMonth = GStrings.DayOfMonth_5th;
                            break;
                        case 6:
                            dayOfMonth = GStrings.DayOfMonth_6th;
                            break;
                        case 7:
                            dayOfMonth = GStrings.DayOfMonth_7th;
                            break;
                        case 8:
                            dayOfMonth = GStrings.DayOfMonth_8th;
                            break;
                        case 9:
                            dayOfMonth = GStrings.DayOfMonth_9th;
                            break;
                        case 10:
                            dayOfMonth = GStrings.DayOfMonth_10th;
                            break;
                        case 11:
                            dayOfMonth = GStrings.DayOfMonth_11th;
                            break;
                        case 12:
                            dayOfMonth = GStrings.DayOfMonth_12th;
                            break;
                        case 13:
                            dayOfMonth = GStrings.DayOfMonth_13th;
                            break;
                        case 14:
                            dayOfMonth = GStrings.DayOfMonth_14th;
                            break;
                        case 15:
                            dayOfMonth = GStrings.DayOfMonth_15th;
                            break;
                        case 16:
                            dayOfMonth = GStrings.DayOfMonth_16th;
                            break;
                        case 17:
                            dayOfMonth = GStrings.DayOfMonth_17th;
                            break;
                        case 18:
                            dayOfMonth = GStrings.DayOfMonth_18th;
                            break;
                        case 19:
                            dayOfMonth = GStrings.DayOfMonth_19th;
                            break;
                        case 20:
                            dayOfMonth = GStrings.DayOfMonth_20th;
                            break;
                        case 21:
                            dayOfMonth = GStrings.DayOfMonth_21st;
                            break;
                        case 22:
                            dayOfMonth = GStrings.DayOfMonth_22nd;
                            break;
                        case 23:
                            dayOfMonth = GStrings.DayOfMonth_23rd;
                            break;
                        case 24:
                            dayOfMonth = GStrings.DayOfMonth_24th;
                            break;
                        case 25:
                            dayOfMonth = GStrings.DayOfMonth_25th;
                            break;
                        case 26:
                            dayOfMonth = GStrings.DayOfMonth_26th;
                            break;
                        case 27:
                            dayOfMonth = GStrings.DayOfMonth_27th;
                            break;
                        case 28:
                            dayOfMonth = GStrings.DayOfMonth_28th;
                            break;
                    }
                }
            }
            // Null means the text named no supported day, so the caller needs a fallback display
            // for these repeat values.
            return dayOfMonth;
        }
    }

}
