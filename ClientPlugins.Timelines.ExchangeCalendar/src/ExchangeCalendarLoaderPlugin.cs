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
		var translator2 = _translator;
		serviceRegistry.RegisterInstance<Office365Authentication>();
		var value = new TimelineType(pluginContext.Spec, "ManicTime/ExchangeCalendar", () => _translator.GetTranslation(NameKey))
			.WithAllowMultipleInstances(true);
		timelineTypeRegistry.RegisterTimeline(value);
		timelineTypeRegistry.RegisterTimelineFactory("ManicTime/ExchangeCalendar", () => new ExchangeCalendarTimeline(value, "ManicTime/ExchangeCalendar", "ManicTime/ExchangeCalendar", (Timeline a) => a.TimelineType.GetDefaultDisplayName()));
		timelineTypeRegistry.RegisterTimelineEntityFactory("ManicTime/ExchangeCalendar", () => new SingleGroupActivity());
		sourceTypeRegistry.RegisterSourceType(new SourceType("ManicTime/ExchangeCalendar", () => _translator.GetTranslation(NameKey), -1).WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("ClientPlugins.Timelines.ExchangeCalendar;component/Icons/Exchange32x32.ico")
			.WithGetDescription(() => translator2.GetTranslation("ManicTime.Plugin.ExchangeCalendar.Description")));
		sourceTypeRegistry.RegisterDayViewLoader("ManicTime/ExchangeCalendar", exchangeCalendarDayViewLoader);
		sourceTypeRegistry.RegisterAddTimelineViewModelFactory("ManicTime/ExchangeCalendar", serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);
		sourceTypeRegistry.RegisterActivityFetcher("ManicTime/ExchangeCalendar", objectBuilder.Build<ExchangeCalendarActivityFetcher>());
	}
}
