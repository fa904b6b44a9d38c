using System.Windows.Controls;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for PlanogramProductHeader.xaml
    /// </summary>
    public partial class PlanogramProductHeader : UserControl
    {
        public PlanogramProductHeader()
        {
            InitializeComponent();
        }
    }
}
