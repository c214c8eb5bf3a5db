// Stand-in for the host program: builds the container, starts the plug-ins it references and drives them as the host does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HostProgram;

public class PluginHost
{
    public HostContainer Container { get; } = new();
    public PluginRegistry Registry { get; } = new();
    public TimelineServices TimelineServices { get; } = new();

    public PluginHost()
    {
        Container.RegisterInstance<ITimelineTypeRegistry>(Registry);
        Container.RegisterInstance<ISourceTypeRegistry>(Registry);
        Container.RegisterInstance<ITimelineFactory>(Registry);
        Container.RegisterInstance<ITimelineEntityFactory>(Registry);
        Container.RegisterInstance<ITimelineServices>(TimelineServices);
        Container.RegisterInstance<ITranslator>(new Translator());
        Container.RegisterInstance<IPE>(new PE());

        var types = Directory.GetFiles(AppContext.BaseDirectory, "*Plugins.*.dll")
            .Select(Assembly.LoadFrom)
            .SelectMany(LoadableTypes)
            .ToArray();
        foreach (var type in types.Where(type => type.GetCustomAttribute<PluginAttribute>() != null))
        {
            Container.RegisterInstance(new PluginContext(type.Assembly.GetName().Name, Path.GetDirectoryName(type.Assembly.Location)));
            Container.Build(type);
        }
        foreach (var type in types.Where(type => typeof(IClientTimelinePlugin).IsAssignableFrom(type) && !type.IsAbstract))
            ((IClientTimelinePlugin)Container.Build(type)).Init(TimelineServices);
    }

    static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(type => type != null);
        }
    }

    public IEnumerable<string> Track(ApplicationInfo application)
    {
        var retrievers = Container.GetAll<IDocumentRetreiver>()
            .OrderBy(retriever => retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);
        DocumentInfo document = null;
        foreach (var retriever in retrievers)
        {
            try
            {
                document = retriever.GetDocument(application);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
            if (document != null)
                break;
        }
        yield return document == null ? "no document" : $"document\t{document.DocumentType}\t{document.DocumentGroupName}\t{document.DocumentName}\t{document.Title}";

        var process = new ActiveProcess { ProcessName = application.ProcessName, ProcessId = application.ProcessId ?? 0 };
        foreach (var provider in Container.GetAll<IApplicationStatusProvider>())
            yield return $"status\t{provider.GetApplicationStatus(process, 0)}";
    }

    public Timeline CreateTimeline(string sourceType, IEnumerable<string> settings)
    {
        var timeline = Registry.Create(sourceType, sourceType);
        foreach (var setting in settings)
        {
            var name = setting[..setting.IndexOf('=')];
            var text = setting[(name.Length + 1)..];
            JToken value;
            try
            {
                value = JToken.Parse(text);
            }
            catch (JsonReaderException)
            {
                value = new JValue(text);
            }
            var property = timeline.GetType().GetProperty(name);
            if (property?.CanWrite == true)
                property.SetValue(timeline, value.ToObject(property.PropertyType));
            else
                timeline.Properties[name] = value.ToObject<object>();
        }
        return timeline;
    }

    public IEnumerable<string> RunTimeline(Timeline timeline, DateTime firstDay, DateTime lastDay)
    {
        var first = firstDay.FromUnshiftedDateTime();
        var last = lastDay.FromUnshiftedDateTime();
        var lines = new List<string>();
        try
        {
            foreach (var activity in Registry.ActivityFetchers[timeline.SourceTypeName].Enumerate(timeline, first, last, null, false))
                if (activity != null)
                    lines.Add(Format("fetcher", activity));
        }
        catch (Exception ex)
        {
            lines.Add($"fetcher error\t{ApplicationLog.Describe(ex)}");
        }

        var shift = (TimeSpan)Container.GetInstance<GlobalAppSettings>().GetDayStartShift();
        var loaded = new TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
        Registry.DayViewLoaders[timeline.SourceTypeName].BeginLoad(
            new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp },
            first.AsStartDateTime(shift),
            (last + 1).AsStartDateTime(shift),
            (results, error) => loaded.TrySetResult((results, error)));
        if (!loaded.Task.Wait(TimeSpan.FromMinutes(2)))
            lines.Add("day view error\tno answer");
        else if (loaded.Task.Result.Item2 != null)
            lines.Add($"day view error\t{ApplicationLog.Describe(loaded.Task.Result.Item2)}");
        else
            lines.AddRange((loaded.Task.Result.Item1[timeline]?.Activities ?? []).Select(activity => Format("day view", activity)));

        TimelineServices.TimelineEvents.OnTimelineRemoved(timeline);
        lines.AddRange(timeline.Properties.Select(setting => $"setting\t{setting.Key}={JsonConvert.SerializeObject(setting.Value)}"));
        return lines;
    }

    static string Format(string source, Activity activity) =>
        $"{source}\t{(activity is Group ? "group" : "activity")}\t{activity.StartTime:yyyy-MM-dd HH:mm}\t{activity.EndTime:yyyy-MM-dd HH:mm}\t{activity.DisplayName ?? activity.Description}\t{activity.Group?.DisplayName}";

    class PE : IPE
    {
    }
}
