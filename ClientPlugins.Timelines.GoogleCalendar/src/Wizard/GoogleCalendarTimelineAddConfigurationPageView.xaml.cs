/*
 * Code-behind for the wizard page view used when adding a timeline.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Shared;
using WpfSourceCommon.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>
///     Interaction logic for GoogleCalendarTimelineAddConfigurationPageView.xaml
/// </summary>
public partial class GoogleCalendarTimelineAddConfigurationPageView : IWizardPageView
{
    public GoogleCalendarTimelineAddConfigurationPageView()
    {
        // Loads the page's XAML markup.
        InitializeComponent();
    }

    /// <summary>
    /// A plain settable property with no logic behind it.
    /// </summary>
    public string TimelineId { get; set; }
}
