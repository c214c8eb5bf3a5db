/*
 * Code-behind for the wizard page view used when changing a timeline's configuration.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using WpfSourceCommon.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>
///     Interaction logic for GoogleCalendarTimelineChangeConfigurationPageView.xaml
/// </summary>
public partial class GoogleCalendarTimelineChangeConfigurationPageView : IWizardPageView
{
    public GoogleCalendarTimelineChangeConfigurationPageView()
    {
        // Loads the page's XAML markup.
        InitializeComponent();
    }

    /// <summary>
    /// A plain settable property with no logic behind it.
    /// </summary>
    public string TimelineId { get; set; }
}
