/*
 * Code-behind for a wizard page view whose constructor only loads its XAML markup.
 */
using WpfSourceCommon.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

/// <summary>
///     Interaction logic for IncompleteGoogleCalendarTimelineConfigurationPageView.xaml
/// </summary>
public partial class IncompleteGoogleCalendarTimelineConfigurationPageView : IWizardPageView
{
    public IncompleteGoogleCalendarTimelineConfigurationPageView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A plain settable property with no logic behind it.
    /// </summary>
    public string TimelineId { get; set; }
}
