/*
 * Holds the groups for one import, one per Outlook category plus a default group, and resolves an
 * appointment's category list to one of them. SetDefaultGroup swaps in the current calendar's
 * fallback group and must be called before GetGroup, which throws otherwise.
 * MapOutlookColorToColor turns an Outlook category color index into an int color built from RGB
 * values.
 */
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookGroups : List<Group>
{
    private Group? m_defaultGroup;
    public Group? DefaultGroup => m_defaultGroup;

    /// <summary>
    /// Replaces the previous default rather than adding another. On the first call m_defaultGroup
    /// is null, Contains finds nothing, and the group is simply appended.
    /// </summary>
    public void SetDefaultGroup(Group defaultGroup)
    {
        if (Contains(m_defaultGroup))
        {
            Remove(m_defaultGroup!);
        }
        m_defaultGroup = defaultGroup;
        Add(m_defaultGroup);
    }

    /// <summary>
    /// Indexes 0 to 25 each map to one fixed RGB color. Any other value throws
    /// ArgumentOutOfRangeException, which escapes GetEvents because its category loop catches only
    /// COMException.
    /// </summary>
    public static int MapOutlookColorToColor(int outlookColor)
    {
        return outlookColor switch
        {
            0 => ColorHelper.RgbValuesToColor(250, 143, 151),
            1 => ColorHelper.RgbValuesToColor(247, 181, 167),
            2 => ColorHelper.RgbValuesToColor(196, 152, 253),
            3 => ColorHelper.RgbValuesToColor(145, 200, 249),
            4 => ColorHelper.RgbValuesToColor(195, 228, 143),
            5 => ColorHelper.RgbValuesToColor(230, 249, 162),
            6 => ColorHelper.RgbValuesToColor(249, 223, 161),
            7 => ColorHelper.RgbValuesToColor(249, 177, 111),
            8 => ColorHelper.RgbValuesToColor(144, 193, 178),
            9 => ColorHelper.RgbValuesToColor(195, 187, 142),
            10 => ColorHelper.RgbValuesToColor(0, 147, 232),
            11 => ColorHelper.RgbValuesToColor(0, 143, 195),
            12 => ColorHelper.RgbValuesToColor(0, 123, 184),
            13 => ColorHelper.RgbValuesToColor(100, 100, 100),
            14 => ColorHelper.RgbValuesToColor(121, 121, 121),
            15 => ColorHelper.RgbValuesToColor(42, 42, 42),
            16 => ColorHelper.RgbValuesToColor(181, 10, 0),
            17 => ColorHelper.RgbValuesToColor(186, 143, 109),
            18 => ColorHelper.RgbValuesToColor(252, 156, 0),
            19 => ColorHelper.RgbValuesToColor(255, 202, 40),
            20 => ColorHelper.RgbValuesToColor(177, 178, 46),
            21 => ColorHelper.RgbValuesToColor(57, 169, 96),
            22 => ColorHelper.RgbValuesToColor(0, 147, 62),
            23 => ColorHelper.RgbValuesToColor(0, 126, 54),
            24 => ColorHelper.RgbValuesToColor(151, 0, 234),
            25 => ColorHelper.RgbValuesToColor(131, 18, 183),
            _ => throw new ArgumentOutOfRangeException("outlookColor")
        };
    }

    public Group GetGroup(string categories)
    {
        if (DefaultGroup == null)
        {
            throw new Exception("Default group not set.");
        }
        if (string.IsNullOrEmpty(categories))
        {
            return DefaultGroup;
        }
        // Only the first semicolon-separated category counts, trimmed, so "Work; Travel" gives
        // "Work". The DisplayName match is exact and case-sensitive, and the default group is in
        // the list too. No match falls back to the default.
        var category = categories.Split(';').First().Trim();
        var group = this.FirstOrDefault(g => g.DisplayName == category);
        if (group == null)
        {
            group = DefaultGroup;
        }
        return group;
    }
}
