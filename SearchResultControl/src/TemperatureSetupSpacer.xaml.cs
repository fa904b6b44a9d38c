/*
 * Code-behind for a spacer control that only loads its XAML layout and adds no behavior of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for TemperatureSetupSpacer.xaml
    /// </summary>
    public partial class TemperatureSetupSpacer : UserControl
    {
        public TemperatureSetupSpacer()
        {
            InitializeComponent();
        }
    }
}
