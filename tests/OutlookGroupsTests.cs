/*
 * Checks how OutlookGroups picks a group for an Outlook category string and how it turns Outlook
 * colour indices into RGB values.
 */
using System;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Groups;
using Xunit;

public class OutlookGroupsTests
{
    [Theory]
    [InlineData("", "Calendar")]
    [InlineData("Red; Blue", "Red")]
    [InlineData("Green", "Calendar")]
    public void CategoriesPickTheirGroupOrTheDefault(string categories, string expected)
    {
        var groups = new OutlookGroups { new Group { DisplayName = "Red" }, new Group { DisplayName = "Blue" } };
        groups.SetDefaultGroup(new Group { DisplayName = "Old" });
        // Setting a second default replaces the first, so the count below stays at three: Red,
        // Blue and the default "Calendar".
        groups.SetDefaultGroup(new Group { DisplayName = "Calendar" });

        // "Red; Blue" resolves to Red, the first listed category, while an empty or unmatched
        // category like "Green" falls back to the default group.
        Assert.Equal(expected, groups.GetGroup(categories).DisplayName);
        Assert.Equal(3, groups.Count);
    }

    [Fact]
    public void NoDefaultGroupIsAnError()
    {
        // With no default group set, a lookup throws a plain Exception.
        Assert.Throws<Exception>(() => new OutlookGroups().GetGroup("Red"));
    }

    [Fact]
    public void OutlookColoursMapToRgb()
    {
        // Indices 0 and 25 are the two ends of the accepted range, and 26 is the first index that
        // is refused.
        Assert.Equal(0xFA8F97, OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(0x8312B7, OutlookGroups.MapOutlookColorToColor(25));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
    }
}
