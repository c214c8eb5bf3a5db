/*
 * Runs a one-page wizard step that connects a Google account, lets the user tick calendars, and
 * saves them as a new or edited Google Calendar timeline. For a new timeline, the authorize
 * command fetches credentials under a freshly generated key and then loads that account's
 * calendars. For an existing timeline, loading the view fills the list right away using the
 * timeline's own key and disables authorization. Moving on runs SaveTimeline on the UI dispatcher,
 * which copies the title, a fixed refresh interval and the ticked calendar ids into the timeline.
 * It then adds the timeline to the shared wizard state or updates it there.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private DelegateCommand authorizeCommand;

        private string title;

        private bool connectionStatusVisible;

        private Exception error;

        private GoogleCalendarListItem[] calendarList;

        private bool calendarListVisible;

        private readonly ITimelineFactory timelineFactory;

        private readonly GoogleCalendarService googleCalendarService;

        /// <summary>
        /// Created once per view model. It is the key passed to GetCredentialsAsync and
        /// GetCalendarList for a new timeline, and it is saved as that timeline's TimelineKey, so
        /// all three refer to the same key.
        /// </summary>
        private readonly string timelineKey = Guid.NewGuid().ToString();

        private Google.Apis.Auth.OAuth2.UserCredential userCredential;

        /// <summary>
        /// Non-null only while OnAuthorize is awaiting credentials; OnCancel checks this to decide
        /// whether there is anything to cancel.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;
            Name = Translation.Current["Google Calendar"];
            Title = Translation.Current["Google Calendar"];
            HelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        public DelegateCommand AuthorizeCommand
        {
            get { return authorizeCommand; }
            private set { authorizeCommand = value; }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                    return;

                title = value;

                // Notifies "WindowTitle" rather than "Title", so the window caption follows this
                // value.
                OnPropertyChanged("WindowTitle");
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return connectionStatusVisible; }
            set
            {
                if (connectionStatusVisible == value)
                    return;

                connectionStatusVisible = value;

                // Both connection-result properties depend on this flag, so they are notified
                // instead of the flag itself.
                OnPropertyChanged("ConnectionSuccessful");
                OnPropertyChanged("ConnectionFailed");
            }
        }

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value)
                    return;

                error = value;

                // Each assignment of a different value is passed to ViewHelper.ShowError before
                // the change notification is raised.
                ViewHelper.ShowError(WindowHost, error);
                OnPropertyChanged("Error");
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return calendarList; }
            set
            {
                if (calendarList == value)
                    return;

                calendarList = value;

                OnPropertyChanged("CalendarList");
            }
        }

        public bool CalendarListVisible
        {
            get { return calendarListVisible; }
            set
            {
                if (calendarListVisible == value)
                    return;

                calendarListVisible = value;

                OnPropertyChanged("CalendarListVisible");
            }
        }

        public bool ConnectionSuccessful
        {
            get
            {
                // An existing timeline requests no new credential, so only the absence of an error
                // counts; a new one also needs a credential from OnAuthorize.
                if (State.EditedTimeline != null)
                    return Error == null;
                else
                    return userCredential != null && Error == null;
            }
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var isNewTimeline = State.EditedTimeline == null;

            if (isNewTimeline == false)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["Google Calendar"] : State.EditedTimeline.DisplayName;

                try
                {
                    // The method is async void, so a failure while loading the list is routed into
                    // Error here instead of being lost.
                    await ShowCalendarList();
                }
                catch (Exception error)
                {
                    Error = error;
                }
            }

            // Only new timelines can be authorized; existing ones reuse the key already stored on
            // the timeline.
            AuthorizeCommand.CanExecute = isNewTimeline;
        }

        /// <summary>
        /// Has two phases: obtain a credential, with cancel support, and then load calendars only
        /// if a credential exists. A cancellation is swallowed and leaves userCredential unchanged,
        /// while any other failure clears it.
        /// </summary>
        private async void OnAuthorize()
        {
            try
            {
                IsRefreshing = true;

                ShowCancelButton = true;

                cancellationTokenSource = new CancellationTokenSource();

                await GetCredentials(cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception error)
            {
                userCredential = null;

                Error = error;
            }
            finally
            {
                // These run before the calendar list loads, so the cancel button is already hidden
                // during that second phase.
                ShowCancelButton = false;
                IsRefreshing = false;
                cancellationTokenSource = null;
            }

            try
            {
                if (userCredential != null)
                    await ShowCalendarList();
            }
            catch (Exception error)
            {
                Error = error;
            }

            // ConnectionSuccessful is computed, and the setter below stays silent when the flag is
            // already true, such as on a second authorization, so it is raised explicitly.
            OnPropertyChanged("ConnectionSuccessful");
            ConnectionStatusVisible = true;
        }

        private async Task<bool> GetCredentials(CancellationToken cancellationToken)
        {
            // The result is kept in the field read by ConnectionSuccessful and SaveTimeline.
            userCredential = await googleCalendarService.GetCredentialsAsync(timelineKey, cancellationToken);

            return userCredential != null;
        }

        private async Task ShowCalendarList()
        {
            // This is null for a new timeline, which selects the branch that uses the generated
            // key.
            var timeline = (GoogleCalendarTimeline)State.EditedTimeline;

            if (timeline == null)
            {
                CalendarList = await googleCalendarService.GetCalendarList(timelineKey);
            }
            else
            {
                CalendarList = await googleCalendarService.GetCalendarList(timeline.TimelineKey);

                // Ticks the returned calendars whose ids were saved earlier. For example, with
                // saved ids {a} and returned calendars a and b, only a is ticked.
                if (timeline.CalendarsToShow != null)
                {
                    EnumerableHelper.Each(
                        CalendarList, 
                        calendar => 
                        {
                            if (timeline.CalendarsToShow.Contains(calendar.Id))
                            {
                                calendar.IsChecked = true;
                            }
                        });
                }
            }

            CalendarListVisible = true;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // SaveTimeline sets bound properties and may show an error dialog, so it is marshalled
            // onto the UI dispatcher, and its bool result is returned.
            return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => SaveTimeline()));
        }

        private bool SaveTimeline()
        {
            // Hidden first and shown again only on the validation failure below.
            ConnectionStatusVisible = false;

            GoogleCalendarTimeline editedTimeline;

            if (State.EditedTimeline == null)
            {
                // A new timeline cannot be saved until authorization has succeeded.
                if (userCredential == null)
                    return false;

                editedTimeline = (GoogleCalendarTimeline)timelineFactory.Create(GoogleCalendarLoaderPlugin.TimelineTypeName, GoogleCalendarLoaderPlugin.SourceTypeName);

                editedTimeline.TimelineKey = timelineKey;
                editedTimeline.SourceAddress = "";

                editedTimeline.SourceTypeName = GoogleCalendarLoaderPlugin.SourceTypeName;
            }
            else
            {
                editedTimeline = (GoogleCalendarTimeline)State.EditedTimeline;
            }

            var timelineTitle = Title;
            if (string.IsNullOrEmpty(timelineTitle))
                timelineTitle = Translation.Current["Google Calendar"];
            editedTimeline.DisplayName = timelineTitle;

            // Reset to five minutes on every save, including edits.
            editedTimeline.UpdateInterval = TimeSpan.FromMinutes(5);

            var calendarList = CalendarList.Where(calendar => calendar.IsChecked).ToArray();

            // With nothing ticked, the error is shown and false keeps the wizard open. For
            // example, three calendars with one ticked save a single id.
            if (calendarList.Any() == false)
            {
                Error = new ArgumentException("Please select at least one calendar.");

                ConnectionStatusVisible = true;

                return false;
            }

            editedTimeline.CalendarsToShow = calendarList.Select(calendar => calendar.Id).ToArray();

            // The wizard started without a timeline, so it is added; otherwise the edited instance
            // is updated in place.
            if (State.EditedTimeline == null)
                State.AddTimeline(editedTimeline);
            else
                State.UpdateTimeline(editedTimeline);

            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // Together with IsLastPage returning true, this makes the wizard a single page.
            return null;
        }

        protected override void OnCancel()
        {
            // When no authorization is in progress, it returns without closing.
            if (cancellationTokenSource == null)
                return;

            // The token is the one GetCredentials is awaiting, so OnAuthorize ends through its
            // swallowed OperationCanceledException.
            cancellationTokenSource.Cancel();
            OnCloseRequested(MessageButtons.Cancel);
        }
    }
}
