// Stand-in for the host's client side: registries that plug-ins fill, timeline events, the add-timeline wizard and its views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }

    public enum TimelinePresentationType
    {
        ActivityGroups
    }

    public class TimelineEvents
    {
        public event EventHandler TimelineRemoved = delegate { };

        public void OnTimelineRemoved(Timeline timeline) => TimelineRemoved(timeline, EventArgs.Empty);
    }

    public interface ITimelineServices
    {
        TimelineEvents TimelineEvents { get; }
    }

    public class TimelineServices : ITimelineServices
    {
        public TimelineEvents TimelineEvents { get; } = new();
    }

    public interface IClientTimelinePlugin
    {
        void Init(ITimelineServices timelineServices);
        IActivityFetcher CreateActivityFetcher(IServiceProvider serviceProvider);
        TimelinePresentationType GetPresentationType();
        IDayViewLoader GetDayViewLoader(IServiceProvider serviceProvider);
    }

    public interface ITimelineWithLogin
    {
        string Name { get; }
        void RevokeAccess();
    }

    public class SourceType(string name, Func<string> getDisplayName, int order)
    {
        public string Name { get; } = name;
        public int Order { get; } = order;
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDisplayName { get; } = getDisplayName;
        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) where T : Activity;
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    using Finkit.ManicTime.Client.ActivityTimelines;

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher);
    }

    // What the plug-ins register, by type name.
    public class PluginRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public Dictionary<string, Func<Activity>> EntityFactories { get; } = new();
        public Dictionary<string, SourceType> SourceTypes { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();
        public Dictionary<string, Func<object>> AddTimelineViewModelFactories { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;
        public void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline => TimelineFactories[timelineTypeName] = factory;
        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) where T : Activity => EntityFactories[timelineTypeName] = factory;
        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;
        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader) => DayViewLoaders[sourceTypeName] = dayViewLoader;
        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel) => AddTimelineViewModelFactories[sourceTypeName] = createViewModel;
        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher) => ActivityFetchers[sourceTypeName] = activityFetcher;

        public Timeline Create(string timelineTypeName, string sourceTypeName)
        {
            var timeline = TimelineFactories[timelineTypeName]();
            timeline.SourceTypeName = sourceTypeName;
            return timeline;
        }

        public T Create<T>(Timeline timeline) where T : Activity, new() =>
            typeof(T) == typeof(Activity) && EntityFactories.TryGetValue(timeline.TypeName ?? "", out var factory) ? (T)factory() : new T();
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult(Activity[] activities, Folder[] subFolders, object timestamp)
    {
        public Activity[] Activities { get; } = activities;
        public Folder[] SubFolders { get; } = subFolders;
        public object Timestamp { get; } = timestamp;
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public class TimelinesMessageClient
    {
        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp = DateTime.UtcNow.Ticks;
            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Cancel
    }

    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> Timelines { get; } = new();

        public void AddTimeline(Timeline timeline) => Timelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline)
        {
            Timelines.Remove(timeline);
            Timelines.Add(timeline);
        }
    }

    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : new()
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<MessageButtons> CloseRequested = delegate { };

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; } = new();
        public object WindowHost { get; set; }
        public bool IsRefreshing { get; set; }
        public bool ShowCancelButton { get; set; }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        public void Cancel() => OnCancel();

        protected virtual void OnCancel() => OnCloseRequested(MessageButtons.Cancel);

        protected void OnCloseRequested(MessageButtons buttons) => CloseRequested(buttons);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class ViewHelper
    {
        public static void ShowError(object windowHost, Exception error)
        {
            if (error != null)
                ApplicationLog.WriteError(error);
        }
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}

namespace WpfSourceCommon.Views
{
    public interface IWizardPageView
    {
        string TimelineId { get; set; }
    }
}
