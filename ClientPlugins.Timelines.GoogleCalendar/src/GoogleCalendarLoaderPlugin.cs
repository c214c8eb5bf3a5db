/*
 * Wires a Google Calendar source into the host when the plugin is constructed. It creates a
 * calendar service rooted at the plugin's content directory, then registers that service and the
 * importer with the service registry before the day-view loader and activity fetcher are built. It
 * then registers the source type with its wizard, loader and fetcher, and the timeline type with a
 * timeline factory and an entity factory. All of these registrations use the same name string.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Shared.Ioc;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// Every source registration below uses SourceTypeName and every timeline registration uses
        /// TimelineTypeName, and both hold the same value.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string NameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            var googleCalendarService = new GoogleCalendarService(pluginContext.ContentDir);
            // The name is given as a lambda, so the translation is looked up each time it is
            // requested. This one TimelineType instance is shared by every timeline the factory
            // creates.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameTranslationKey)).WithAllowMultipleInstances();

            serviceRegistry.RegisterInstance(googleCalendarService);
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();
            var dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NameTranslationKey), 1)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                .WithIcon32Path("GoogleCalendar32.png")
                .WithGetDescription(() => translator.GetTranslation("Wizard.GoogleCalendar.AddTimelineDescription")));

            // Passing GetInstance as a method group defers resolving the view model until the host
            // asks for the add-timeline wizard.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>);
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, dayViewLoader);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());

            // Each call builds a new GoogleCalendarTimeline whose display name is the type's
            // default.
            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, timeline => timeline.TimelineType.GetDefaultDisplayName()));
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Each timeline entity of this type is created as a new SingleGroupActivity.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());
        }
    }
}
