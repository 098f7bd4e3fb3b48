/*
 * Code-behind of the graph window; it only loads its XAML.
 */
using System.Windows;

namespace RadarTypeLiquidLevelGauge.Views
{
    public partial class GraphWindow : Window
    {
        public GraphWindow()
        {
            InitializeComponent();
        }
    }
}
