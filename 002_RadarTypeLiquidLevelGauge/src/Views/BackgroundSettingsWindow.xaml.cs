/*
 * Code-behind of the background settings dialog; it only loads its XAML.
 */
using System.Windows;

namespace RadarTypeLiquidLevelGauge.Views
{
    public partial class BackgroundSettingsWindow : Window
    {
        public BackgroundSettingsWindow()
        {
            InitializeComponent();
        }
    }
}
