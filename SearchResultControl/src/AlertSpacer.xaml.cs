/*
 * Empty user control whose only code loads its XAML layout.
 */
using System.Windows.Controls;

namespace SearchResultControl
{
	public partial class AlertSpacer : UserControl
	{
		public AlertSpacer()
		{
			this.InitializeComponent();
		}
	}
}
