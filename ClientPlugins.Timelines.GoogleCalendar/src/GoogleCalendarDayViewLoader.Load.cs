/*
 * Gives GoogleCalendarDayViewLoader a Load member for a date whose body is empty, so calling it
 * has no effect.
 */
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Calendar.v3.Data;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Client.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public partial class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        public void Load(int date)
        {
        }
    }
}
