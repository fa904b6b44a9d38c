/*
 * Renders one carrier as a button labeled with its name. Clicking it raises CarrierSelected with
 * the carrier's ID and name. SetActive only recolors the button and does not track which carrier
 * is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SearchResultControl
{
    /// <summary>
    /// Event payload holding a carrier's ID and name, fixed at construction.
    /// </summary>
    public class SelectedCarrierInfo
    {
        public int CarrierID
        {
            get; private set;
        }
        public string CarrierName
        {
            get; private set;
        }

        public SelectedCarrierInfo(int ID, string name)
        {
            CarrierID = ID;
            CarrierName = name;
        }
    }
	/// <summary>
	/// Interaction logic for CellCarrierItem.xaml
	/// </summary>
	public partial class CellCarrierItem : UserControl
	{
        public event EventHandler<SelectedCarrierInfo> CarrierSelected;

        public SelectedCarrierInfo CarrierInfo
        {
            get; private set;
        }

        public CellCarrierItem(int ID, string name)
		{
			this.InitializeComponent();
            CarrierInfo = new SelectedCarrierInfo(ID, name);
            btnCarrier.Content = CarrierInfo.CarrierName;
        }

        public void SetActive()
        {
            btnCarrier.Background = Brushes.LightGreen;
        }

        private void btnCarrier_Click(object sender, RoutedEventArgs e)
        {
            if (CarrierSelected != null)
            {
                // The control itself is passed as sender, so a listener can call SetActive on it.
                CarrierSelected(this, CarrierInfo);
            }
        }
    }
}
