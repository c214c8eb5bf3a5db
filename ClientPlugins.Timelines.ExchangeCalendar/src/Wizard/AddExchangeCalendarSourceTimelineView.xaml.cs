/*
 * Hosts the XAML view for the Exchange calendar timeline wizard page and builds its visual tree
 * from the markup when constructed.
 */
using System.Net.Http;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Newtonsoft.Json;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            this.InitializeComponent();
        }
    }
}
