/*
 * Exercises the Outlook calendar plugin. It runs the plugin through the shared host as a timeline
 * and as an add-timeline wizard, and tests its category grouping and colour mapping directly. With
 * no Outlook on the test machine, every path that reaches Outlook is expected to end in a
 * DllNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Plugins.Groups;
using Xunit;

namespace Tests;

[Collection("host")]
public class OutlookCalendarTests(HostFixture fixture)
{
    [Fact]
    public void Fetcher_and_day_view_loader_hand_back_the_failure_to_reach_Outlook()
    {
        // The timeline is created by the plugin's source type name, with a settings line selecting
        // one calendar.
        var timeline = fixture.Host.CreateTimeline(OutlookCalendarLoaderPlugin.SourceTypeName, ["""OutlookCalendars=[{"Name":"Calendar","Color":1}]"""]);

        // Runs a single day, from 10 December to 10 December, and collects the host's output
        // lines.
        var lines = fixture.Host.RunTimeline(timeline, new DateTime(2026, 12, 10), new DateTime(2026, 12, 10)).ToArray();

        // The fetcher reports its failure first, then the day view loader reports its own.
        Assert.StartsWith("fetcher error\tDllNotFoundException", lines[0]);
        Assert.StartsWith("day view error\tDllNotFoundException", lines[1]);
    }

    [Fact]
    public void Events_are_grouped_by_their_first_known_category()
    {
        var groups = new OutlookGroups();
        var work = new Group { DisplayName = "Work" };
        var home = new Group { DisplayName = "Home" };
        var calendar = new Group { DisplayName = "Calendar" };
        groups.Add(work);
        groups.Add(home);
        groups.SetDefaultGroup(calendar);

        Assert.Same(work, groups.GetGroup("Work"));
        // Among "Travel", "home" and "Work", "Travel" is unknown and skipped. "home" then matches
        // "Home" despite its case, and wins because it comes before "Work".
        Assert.Same(home, groups.GetGroup("Travel, home, Work"));
        // An empty category string and an unknown one both fall back to the default group.
        Assert.Same(calendar, groups.GetGroup(""));
        Assert.Same(calendar, groups.GetGroup("Travel"));
        Assert.Equal(0xC11A25, OutlookGroups.MapOutlookColorToColor(16));
        // Colour index 99, which is out of range, gets the same colour as index 0.
        Assert.Equal(OutlookGroups.MapOutlookColorToColor(0), OutlookGroups.MapOutlookColorToColor(99));
    }

    [Fact]
    public void The_wizard_creates_the_timeline_of_the_plugins_type()
    {
        // The wizard comes from the registry's factory for this source type.
        var wizard = (AddOutlookCalendarSourceTimelineViewModel)fixture.Host.Registry.AddTimelineViewModelFactories[OutlookCalendarLoaderPlugin.SourceTypeName]();
        wizard.OutlookCalendars = new List<OutlookCalendarModelItem>
        {
            new() { OutlookCalendarFolder = new OutlookCalendarFolder { Name = "Calendar", Id = "1" }, IsChecked = true }
        };

        // WizardOk is non-public, so it is reached by reflection, and its bool result is unboxed.
        var saved = (bool)typeof(AddOutlookCalendarSourceTimelineViewModel).GetMethod("WizardOk", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(wizard, null)!;

        // Created by the plug-in's type name, the timeline goes on to its test import, which fails here without Outlook.
        Assert.False(saved);
        Assert.IsType<DllNotFoundException>(wizard.Error);
    }
}
