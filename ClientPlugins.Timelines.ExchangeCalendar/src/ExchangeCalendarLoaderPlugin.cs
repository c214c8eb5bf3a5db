/*
 * Wires the Exchange calendar plugin into the host when it is constructed. It registers the Office
 * 365 calendar service, credentials and authentication objects. It registers a multi-instance
 * timeline type, with factories for its timelines and for SingleGroupActivity entities. It then
 * registers a source type with its day view loader, add-timeline view model factory and activity
 * fetcher. The timeline type and the source type are registered under two constants that hold the
 * same string.
 */
using Finkit.ManicTime.Client;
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
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

namespace ClientPlugins.Timelines.ExchangeCalendar;

[Plugin]
public class ExchangeCalendarLoaderPlugin
{
	private const string NameKey = "ManicTime.Plugin.ExchangeCalendar.Name";

	private readonly ITranslator _translator;

	public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
	{
		_translator = translator;
		serviceRegistry.RegisterInstance<Office365CalendarService>();
		var exchangeCalendarDayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
		serviceRegistry.RegisterInstance<Office365Credentials>();
		serviceRegistry.RegisterInstance<Office365Authentication>();
		// The display name is fetched through the translator whenever the delegate runs, not once
		// at registration.
		var timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => _translator.GetTranslation(NameKey))
			.WithAllowMultipleInstances(true);
		timelineTypeRegistry.RegisterTimeline(timelineType);
		// Each timeline the factory creates takes its default display name from its timeline type.
		timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, (Timeline a) => a.TimelineType.GetDefaultDisplayName()));
		timelineTypeRegistry.RegisterTimelineEntityFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());
		// The -1 is passed as given to SourceType.
		sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName, () => _translator.GetTranslation(NameKey), -1).WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("ClientPlugins.Timelines.ExchangeCalendar;component/Icons/Exchange32x32.ico")
			.WithGetDescription(() => _translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));
		sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarDayViewLoader);
		// Passing the method group means the service locator resolves a fresh view model lookup on
		// each factory call.
		sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);
		sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
	}
}
