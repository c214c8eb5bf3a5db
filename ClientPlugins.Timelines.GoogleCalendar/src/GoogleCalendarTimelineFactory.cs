/*
 * Gives GoogleCalendarTimeline its timeline factory; all behaviour comes from the generic
 * TimelineFactory base, which receives the service provider unchanged.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimelineFactory : TimelineFactory<GoogleCalendarTimeline>
    {
        public GoogleCalendarTimelineFactory(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }
}
