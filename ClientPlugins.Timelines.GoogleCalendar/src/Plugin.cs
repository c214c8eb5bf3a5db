using System;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
///     ManicTime client timeline plugin class for ClientPlugins.GoogleCalendarTimeline
/// </summary>
public class Plugin : IClientTimelinePlugin
{
    #region IClientTimelinePlugin Members

    /// <summary>
    ///     Called once by system, when ClientPlugins.GoogleCalendarTimeline is initializing.
    /// </summary>
    /// <remarks>
    ///     At this point, Timeline.Key property is constant
    ///     and is also valid for accessing settings.
    ///     Register handlers for client side events here.
    /// </remarks>
    public void Init(ITimelineServices timelineServices)
    {
        timelineServices.TimelineEvents.TimelineRemoved += TimelineRemoved;
    }

    /// <summary>
    ///     Gets the fetcher for ClientPlugins.GoogleCalendarTimeline activities.
    /// </summary>
    public IActivityFetcher CreateActivityFetcher(IServiceProvider serviceProvider)
    {
        return serviceProvider.GetRequiredService<GoogleCalendarActivityFetcher>();
    }

    /// <summary>
    ///     Called by timeline system to determine how to draw ClientPlugins.GoogleCalendarTimeline.
    /// </summary>
    public TimelinePresentationType GetPresentationType()
    {
        return TimelinePresentationType.ActivityGroups;
    }

    public IDayViewLoader GetDayViewLoader(IServiceProvider serviceProvider)
    {
        return null;
    }

    #endregion

    /// <summary>
    ///     Cleanup task. Removes all stored settings.
    /// </summary>
    void TimelineRemoved(object sender, EventArgs e)
    {
        var timeline = (Timeline)sender;
        if (timeline.PluginKey != GoogleCalendarTimeline.PluginKey)
            return;

        new GoogleCalendarTimelineFactory(null).RemoveSettings(timeline);
    }
}
