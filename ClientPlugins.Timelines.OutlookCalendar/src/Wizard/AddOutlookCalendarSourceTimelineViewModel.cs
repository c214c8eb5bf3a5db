/*
 * Lists the calendar folders that OutlookCalendarImporter finds, lets the user tick some and set a
 * title, an update interval in seconds and whether categories are used, then builds or updates an
 * OutlookCalendarTimeline from those choices. OnViewLoaded fills the list on first load only.
 * CanMoveToNextPage runs validation on a pool thread, which hands the work back to the UI
 * dispatcher. WizardOk assembles the timeline, fetches one day of events as a test, and adds or
 * updates the timeline in the shared wizard State. Any exception goes into Error and keeps the
 * wizard on this page, which is also its last page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory m_timelineFactory;
        private readonly ITimelineEntityFactory m_timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;
        private string m_updateInterval;
        private string m_title;
        private List<OutlookCalendarModelItem> m_outlookCalendars;
        private bool m_connectionStatusVisible;
        private Exception m_error;
        private bool m_useCategories;

        public string UpdateInterval
        {
            get => m_updateInterval;
            set
            {
                if (m_updateInterval == value)
                    return;
                m_updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => m_title;
            set
            {
                if (m_title == value)
                    return;
                m_title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => m_outlookCalendars;
            set
            {
                if (m_outlookCalendars == value)
                    return;
                m_outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => m_connectionStatusVisible;
            set
            {
                if (m_connectionStatusVisible == value)
                    return;
                m_connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => m_error;
            set
            {
                if (m_error == value)
                    return;
                m_error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// Computed from OutlookCalendars, so no setter raises a change for it; OnViewLoaded raises
        /// it by hand after the list is filled.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars != null && OutlookCalendars.Count > 1;

        public bool UseCategories
        {
            get => m_useCategories;
            set
            {
                if (m_useCategories == value)
                    return;
                m_useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
          ITimelineFactory timelineFactory,
          ITimelineEntityFactory timelineEntityFactory,
          GlobalAppSettings globalAppSettings)
        {
            m_timelineFactory = timelineFactory;
            m_timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
            Name = Translation.Current["ADD_OUTLOOK_TIMELINE_TITLE"];
            Title = Translation.Current["ADD_OUTLOOK_TIMELINE_TITLE"];
            // Kept as text for binding; WizardOk reads it as seconds, so "30" means a 30-second
            // interval.
            UpdateInterval = "30";
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            // A reload keeps the existing list, so the user's ticks and edits survive; rebuilding
            // it would lose them.
            if (!isReloaded)
            {
                List<OutlookCalendarFolder> calendarFolders = OutlookCalendarImporter.GetAllCalendarFolders();
                OutlookCalendars = calendarFolders.Select(a => new OutlookCalendarModelItem()
                {
                    OutlookCalendarFolder = a
                }).ToList();
                // A lone folder is ticked up front because at least one ticked calendar is needed
                // to finish.
                if (OutlookCalendars.Count == 1)
                    OutlookCalendars[0].IsChecked = true;
                if (State.EditedTimeline != null)
                {
                    // Ticks each folder whose Id matches a calendar already saved on the timeline
                    // being edited.
                    OutlookCalendars.Where(a => (State.EditedTimeline as OutlookCalendarTimeline).OutlookCalendars.Any(b => b.OutlookCalendarId == a.OutlookCalendarFolder.Id)).Each((a => a.IsChecked = true));
                    Title = !string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? State.EditedTimeline.DisplayName : Translation.Current["ADD_OUTLOOK_TIMELINE_TITLE"];
                    // Shows the stored interval as whole seconds, e.g. a 30-minute interval
                    // becomes "1800".
                    UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                    UseCategories = (State.EditedTimeline as OutlookCalendarTimeline).UseCategories;
                }
            }
            base.OnViewLoaded(isReloaded);
            OnPropertyChanged(nameof(MultipleCalendars));
        }

        /// <summary>
        /// The returned task finishes when the dispatcher has run ValidateAndSave; the pool thread
        /// blocks on Invoke, not the caller.
        /// </summary>
        public override Task<bool> CanMoveToNextPage() => Task.Run(ValidateOnDispatcher);

        private bool ValidateOnDispatcher() => Application.Current.Dispatcher.Invoke(ValidateAndSave);

        private bool ValidateAndSave()
        {
            // Text that is empty or not an integer, e.g. "abc", is reset to "30", so the int.Parse
            // in WizardOk does not throw on it.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                UpdateInterval = "30";
            if (WizardOk())
                return true;
            // Set on every failed attempt, including when no calendar is ticked and Error stays
            // unchanged.
            ConnectionStatusVisible = true;
            return false;
        }

        private int GetCalendarColor(string id)
        {
            // When editing, a calendar keeps its saved colour, looked up by folder Id. If two
            // saved entries share an Id, SingleOrDefault throws, and WizardOk records that in
            // Error.
            OutlookCalendar outlookCalendar = State.EditedTimeline != null ? (State.EditedTimeline as OutlookCalendarTimeline).OutlookCalendars.SingleOrDefault(a => a.OutlookCalendarId == id) : null;
            if (outlookCalendar != null)
                return outlookCalendar.Color;
            // Calendars with no saved colour get this fixed RGB default.
            return ColorHelper.RgbValuesToColor(220, 49, 141);
        }

        private bool WizardOk()
        {
            try
            {
                OutlookCalendarTimeline calendarTimeline;

                List<OutlookCalendar> list = OutlookCalendars.Where(a => a.IsChecked).Select(a => new OutlookCalendar()
                {
                    Name = a.OutlookCalendarFolder.Name,
                    OutlookCalendarId = a.OutlookCalendarFolder.Id,
                    Color = GetCalendarColor(a.OutlookCalendarFolder.Id)
                }).ToList();
                // With nothing ticked the page refuses to advance, and no timeline is created or
                // changed.
                if (list.Count == 0)
                    return false;
                if (State.EditedTimeline == null)
                {
                    // A new timeline comes from the factory; its source type is then also set
                    // directly on the instance.
                    calendarTimeline = (OutlookCalendarTimeline)m_timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, OutlookCalendarLoaderPlugin.SourceTypeName);
                    calendarTimeline.SourceTypeName = OutlookCalendarLoaderPlugin.SourceTypeName;
                }
                else
                    calendarTimeline = (OutlookCalendarTimeline)State.EditedTimeline;
                calendarTimeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["ADD_OUTLOOK_TIMELINE_TITLE"];
                calendarTimeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 30.0 : int.Parse(UpdateInterval));
                calendarTimeline.UseCategories = UseCategories;
                calendarTimeline.OutlookCalendars = list;
                calendarTimeline.SourceAddress = "";
                // A test fetch from today's midnight to tomorrow's midnight, adjusted by the
                // day-start shift; the events are discarded. If Outlook access fails, the
                // exception skips the add or update below and lands in Error. The group and
                // activity factories tie any created entities to this timeline.
                OutlookCalendarImporter.GetEvents(
                    list,
                    UseCategories,
                    () => m_timelineEntityFactory.Create<Group>(calendarTimeline),
                    () => m_timelineEntityFactory.Create<Activity>(calendarTimeline),
                    Clock.Now().Date,
                    Clock.Now().AddDays(1).Date,
                    (TimeSpan)_globalAppSettings.GetSnapshot().GetDayStartShift());
                // A new timeline is added to the wizard State, and an edited one is replaced
                // there; this runs only after the test fetch succeeded.
                if (State.EditedTimeline == null)
                    State.AddTimeline(calendarTimeline);
                else
                    State.UpdateTimeline(calendarTimeline);
            }
            catch (Exception ex)
            {
                Error = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// No following page, so moving on from this page finishes the wizard.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState> GetNextPage() => null;

        public override bool IsLastPage => true;
    }
}
