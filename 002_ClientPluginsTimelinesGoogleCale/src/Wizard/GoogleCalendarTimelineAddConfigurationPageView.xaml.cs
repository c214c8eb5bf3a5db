using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Localization;
using Finkit.ManicTime.Plugins.CalendarGroup;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Deprecated;
using WpfSourceCommon.Views;
using WpfSourceCommon.Views.Messages;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>
///     Interaction logic for GoogleCalendarTimelineAddConfigurationPageView.xaml
/// </summary>
public partial class GoogleCalendarTimelineAddConfigurationPageView : IWizardPageView
{
    public GoogleCalendarTimelineAddConfigurationPageView()
    {
        InitializeComponent();
    }

    public string TimelineId { get; set; }
}
