// Stand-in for the host's timeline model: timelines, their types and the activities and groups they show.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Time;

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timelines.Timeline timeline) where T : Activity, new();
    }
}

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType(string spec, string typeName, Func<string> getName)
    {
        public string Spec { get; } = spec;
        public string TypeName { get; } = typeName;
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances = true)
        {
            AllowMultipleInstances = allowMultipleInstances;
            return this;
        }

        public string GetDefaultDisplayName() => getName();
    }

    public class Timeline
    {
        readonly Func<Timeline, string> getDefaultDisplayName;
        string displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public Timeline(ITimelineServices timelineServices)
        {
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public string PluginKey => TypeName;
        public string TimelineKey { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }

        public string DisplayName
        {
            get => displayName ?? getDefaultDisplayName?.Invoke(this);
            set => displayName = value;
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public T GetPropertyValueOrDefault<T>(string name) =>
            Properties.TryGetValue(name, out var value) && value is T typed ? typed : default;
    }

    public interface ITimelineFactory
    {
        Timeline Create(string timelineTypeName, string sourceTypeName);
    }

    public class TimelineFactory<T>(IServiceProvider serviceProvider) where T : Timeline
    {
        public void RemoveSettings(Timeline timeline) => timeline.Properties.Clear();
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity
    {
        object color;

        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public string DisplayName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string DescriptionForEditing { get; set; }
        public string AdditionalData { get; set; }
        public string SourceId { get; set; }
        public string ColorTag { get; set; }
        public string Words { get; set; }
        public bool IsActive { get; set; }
        public bool IsFilteredOut { get; set; }
        public Group Group { get; set; }

        // Kept boxed, so that an activity loads where WPF doesn't.
        public System.Windows.Media.Color Color
        {
            get => color is System.Windows.Media.Color value ? value : default;
            set => color = value;
        }

        public static DateTime IncludeShiftDelta(DateTime date, DayStartShift dayStartShift) => date + dayStartShift.timeOfDay;
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group : Activity
    {
        public enum Colors
        {
            Pink
        }

        public new int Color { get; set; }
        public string DisplayKey { get; set; }
        public bool First { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins.Tags
{
    public class TagSet
    {
        readonly List<string> words = new();

        public static TagSet FromWords(string words)
        {
            var set = new TagSet();
            set.words.AddRange((words ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries));
            return set;
        }

        public void Add(string word) => words.Add(word);

        public override string ToString() => string.Join(" ", words);
    }
}
