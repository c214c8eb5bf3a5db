/*
 * Drives a single wizard page that creates or edits an Exchange calendar timeline. The constructor
 * sets default field values, and OnViewLoaded copies values and stored credentials from the edited
 * timeline, if there is one, before running a connection test. TestConnection refreshes the token
 * and fetches today's calendar items, recording the outcome in IsAuthSuccess. CanMoveToNextPage
 * validates the interval and calls SaveTimeline only when IsAuthSuccess is set. The shared
 * credentials object is loaded in OnViewLoaded and written back into the timeline options by
 * SaveTimeline.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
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
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Newtonsoft.Json;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Authentication auth;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalendarService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;
        /// <summary>
        /// Set only in OnViewLoaded when an existing timeline is opened; TestConnection passes its
        /// negation to the token refresh.
        /// </summary>
        private bool isEditing;
        private DelegateCommand testConnectionCommand;
        /// <summary>
        /// Holds seconds as text for binding; SaveTimeline parses it into the timeline's TimeSpan.
        /// </summary>
        private string updateInterval;
        private string title;
        private bool connectionStatusVisible;
        /// <summary>
        /// Gates saving: CanMoveToNextPage saves only while this is true, and only TestConnection
        /// sets it.
        /// </summary>
        private bool isAuthSuccess;
        private Exception error;

        public DelegateCommand TestConnectionCommand
        {
            get => testConnectionCommand;
            set => testConnectionCommand = value;
        }

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                // Notifies the view only on a real change, so setting the same value again raises
                // nothing.
                if (updateInterval != value)
                {
                    updateInterval = value;
                    OnPropertyChanged(nameof(UpdateInterval));
                }
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible != value)
                {
                    connectionStatusVisible = value;
                    OnPropertyChanged(nameof(ConnectionStatusVisible));
                }
            }
        }

        public bool IsAuthSuccess
        {
            get => isAuthSuccess;
            set
            {
                if (isAuthSuccess != value)
                {
                    isAuthSuccess = value;
                    OnPropertyChanged(nameof(IsAuthSuccess));
                }
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error != value)
                {
                    error = value;
                    OnPropertyChanged(nameof(Error));
                }
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials,
            Office365Authentication authentication, Office365CalendarService office365CalendarService,
            IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.auth = authentication;
            this.office365CalendarService = office365CalendarService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;

            Name = Translation.Current["Timelines_ExchangeCalendar_ExchangeTimelineEditorTitle"];
            Title = Translation.Current["Timelines_ExchangeCalendar_ExchangeTimelineEditorTitle"];
            // Default interval of 900 seconds, which is 15 minutes.
            UpdateInterval = "900";
            this.HelpTopic = WebTopics.HelpAddExchangeTimeline;
            this.IsAuthSuccess = false;

            // The test button stays enabled at all times, and each press starts a new
            // TestConnection run.
            this.TestConnectionCommand = new DelegateCommand(this.TestConnection)
            {
                CanExecute = true
            };
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // A null EditedTimeline means a new timeline, so the constructor defaults stay and no
            // test runs automatically.
            if (this.State.EditedTimeline != null)
            {
                Title = !string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName)
                    ? this.State.EditedTimeline.DisplayName
                    : Translation.Current["Timelines_ExchangeCalendar_ExchangeTimelineName"];
                // Assumes the edited timeline is an ExchangeCalendarTimeline; an interval of 15
                // minutes shows as "900", while a fractional value such as 90.5 seconds shows as
                // "90.5" and is reset to "900" by CanMoveToNextPage.
                UpdateInterval = ((ExchangeCalendarTimeline)this.State.EditedTimeline).UpdateInterval
                    .TotalSeconds.ToString();
                var editedTimeline = (ExchangeCalendarTimeline)this.State.EditedTimeline;
                // Without a stored access token the global credentials are left as they are.
                if (editedTimeline.AccessToken != null)
                    this.credentials.SetGlobalCredentialsFromTimelineOptions(editedTimeline);
                this.isEditing = true;
                // Testing at once lets an existing timeline be saved without pressing the test
                // button.
                TestConnection();
            }
        }

        private async void TestConnection()
        {
            try
            {
                // Clears the previous result so a stale error is not shown while the new attempt
                // runs.
                Error = null;
                ConnectionStatusVisible = false;
                await auth.RefreshTokenSilentlyAsync(isEditing == false).ConfigureAwait(false);
                // Queries the range from today to today as a live check that the token works; the
                // returned items are not used.
                await office365CalendarService
                    .GetCalendarItems(Clock.Now().Date, Clock.Now().Date);
                IsAuthSuccess = true;
            }
            catch (Exception e)
            {
                // A failure in either the token refresh or the query lands here and makes the
                // status visible.
                Error = e;
                ApplicationLog.WriteError(e);
                IsAuthSuccess = false;
                ConnectionStatusVisible = true;
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // Runs the check through the UI dispatcher because it sets bound properties and may
            // save the timeline.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // Text that is empty, non-numeric or outside the int range, for example "abc" or
                // "99999999999", falls back to 900 seconds.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out int _))
                {
                    UpdateInterval = "900";
                }

                if (IsAuthSuccess)
                {
                    SaveTimeline();
                    return true;
                }
                else
                {
                    // Shows the connection status and keeps the wizard on this page.
                    ConnectionStatusVisible = true;
                    return false;
                }
            }));
        }

        private void SaveTimeline()
        {
            // Reuses the timeline being edited, or creates a new one of the Exchange calendar
            // type.
            var timeline = (ExchangeCalendarTimeline)(this.State.EditedTimeline
                ?? timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.SourceTypeName));
            timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
            timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Timelines_ExchangeCalendar_ExchangeTimelineName"];
            // int.Parse relies on CanMoveToNextPage having validated the text first; for example,
            // "1800" becomes 30 minutes.
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
            // Writes the current credentials into the timeline, the counterpart of
            // SetGlobalCredentialsFromTimelineOptions in OnViewLoaded.
            credentials.SaveToTimelineOptions(timeline);

            // A new timeline is added to the wizard state, and an edited one is updated in place.
            if (this.State.EditedTimeline == null)
                this.State.AddTimeline(timeline);
            else
                this.State.UpdateTimeline(timeline);
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is the only page, so there is no next page.
            return null;
        }

        public override bool IsLastPage => true;
    }
}
