using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using WpfSourceCommon.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.ConfigurationView;

/// <summary>
///     Interaction logic for GoogleCalendarTimelineConfigurationPanel.xaml
/// </summary>
public partial class GoogleCalendarTimelineConfigurationPanel : IWizardPageView
{
    public GoogleCalendarTimelineConfigurationPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    ///     This property will be filled in by wizard task calling plugin.
    /// </summary>
    public string TimelineId { get; set; }
}
