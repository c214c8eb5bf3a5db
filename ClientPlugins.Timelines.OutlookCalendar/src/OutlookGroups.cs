/*
 * Picks the group for an Outlook item from its category text. Groups are registered by display
 * name, and GetGroup takes the first listed category that names a registered group, falling back
 * to the default group. MapOutlookColorToColor turns an Outlook category colour number into a
 * colour from a fixed RGB table.
 */
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Groups of Outlook's categories, and the group of events that have none of them
    /// </summary>
    public class OutlookGroups
    {
        // RGB of Outlook's category colours, by their number (olCategoryColorNone = 0 ... olCategoryColorDarkMaroon = 25)
        private static readonly int[][] CategoryColors =
        {
            new[] { 255, 255, 255 }, new[] { 231, 161, 162 }, new[] { 249, 186, 137 }, new[] { 247, 221, 143 }, new[] { 252, 250, 144 },
            new[] { 120, 209, 104 }, new[] { 159, 220, 201 }, new[] { 198, 210, 176 }, new[] { 157, 183, 232 }, new[] { 181, 161, 226 },
            new[] { 218, 174, 194 }, new[] { 218, 217, 220 }, new[] { 107, 121, 148 }, new[] { 191, 191, 191 }, new[] { 111, 111, 111 },
            new[] { 79, 79, 79 }, new[] { 193, 26, 37 }, new[] { 226, 98, 13 }, new[] { 199, 121, 48 }, new[] { 185, 179, 0 },
            new[] { 54, 143, 43 }, new[] { 50, 155, 122 }, new[] { 119, 139, 69 }, new[] { 40, 88, 165 }, new[] { 92, 63, 163 },
            new[] { 147, 68, 107 }
        };

        /// <summary>
        /// Keys ignore case, and adding a group whose name is already present replaces the earlier
        /// group.
        /// </summary>
        private readonly Dictionary<string, Group> groups = new Dictionary<string, Group>(StringComparer.OrdinalIgnoreCase);
        private Group defaultGroup;

        public void Add(Group group)
        {
            groups[group.DisplayName] = group;
        }

        public void SetDefaultGroup(Group group)
        {
            defaultGroup = group;
        }

        public Group GetGroup(string categories)
        {
            // Categories are split on commas and trimmed: for "personal, Work" with only Work
            // registered, the Work group comes back. Null text or no match gives the default
            // group, which is null if none was set.
            return (categories ?? "").Split(',')
                .Select(category => category.Trim())
                .Where(category => groups.ContainsKey(category))
                .Select(category => groups[category])
                .FirstOrDefault() ?? defaultGroup;
        }

        public static int MapOutlookColorToColor(int outlookColor)
        {
            // Numbers outside the table fall back to entry 0, so 30 or -1 map the same as 0.
            var rgb = outlookColor >= 0 && outlookColor < CategoryColors.Length ? CategoryColors[outlookColor] : CategoryColors[0];
            return ColorHelper.RgbValuesToColor(rgb[0], rgb[1], rgb[2]);
        }
    }
}
