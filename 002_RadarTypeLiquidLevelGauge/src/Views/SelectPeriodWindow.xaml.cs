/*
 * Code-behind of the period selection dialog; it only loads its XAML.
 */
using System.Windows;

namespace RadarTypeLiquidLevelGauge.Views
{
    public partial class SelectPeriodWindow : Window
    {
        public SelectPeriodWindow()
        {
            InitializeComponent();
        }
    }
}
