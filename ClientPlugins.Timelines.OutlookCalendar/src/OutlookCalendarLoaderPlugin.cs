/*
 * Registers the Outlook calendar timeline with the host when the plugin is constructed. The
 * constructor builds one timeline type that disallows multiple instances and registers factories
 * for the timeline and its SingleGroupActivity entries. It then registers, under a single source
 * type name, the source type itself, the add-timeline view model, the activity fetcher and the day
 * view loader, and registers the timeline type last. Display names and descriptions are looked up
 * through the translator each time those lambdas run, not once at startup.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            this.translator = translator;

            // The type is marked as not allowing multiple instances, and the same object is
            // captured by the factory below, so every created timeline refers to it.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameTranslationKey)).WithAllowMultipleInstances(false);
            // The timeline's default display name is taken from its timeline type, which in turn
            // asks the translator for the name key.
            timelineTypeRegistry.RegisterTimelineFactory<OutlookCalendarTimeline>(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, timeline => timeline.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(SourceTypeName), 75).WithHelpTopic(WebTopics.HelpAddOutlookTimeline).WithIcon32Path("Images/Icon32.png").WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.OutlookCalendar.Description")));
            // The view model factory is a method group, so an instance is requested from the
            // service locator on each call rather than once here.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);

            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());

            var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, dayViewLoader);

            // The timeline type is registered after its factories and the source type's fetcher
            // and loader are in place.
            timelineTypeRegistry.RegisterTimeline(timelineType);
        }
    }
}
