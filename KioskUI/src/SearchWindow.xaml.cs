/*
 * Runs the kiosk's product search screen. Each key release in the search box filters the main
 * window's products by name and refills a static stack panel with result popups. Choosing a
 * product in any popup that has a click handler copies every popup's nonzero count into the main
 * window's cart and raises changeScreen to open the cart. A one-second timer keeps pulling focus
 * back to the search box. The Home button raises EndSession instead of changing screens.
 */
using KioskUI.Types;
using NLog;
using SearchResultControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using SeltaDor;
using VEDEXEngine;
using WpfKb.Controls;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for SearchWindow.xaml
    /// </summary>
	public partial class SearchWindow : Window
	{
		public MainWindow winMain;
		public event EventHandler<WindowOperationArgs> changeScreen;
		public event EventHandler<EventArgs> EndSession;
		/// <summary>
		/// Started in the constructor and never stopped here, so every second the search box takes
		/// focus back from whatever else holds it.
		/// </summary>
		private DispatcherTimer focusTimer = new DispatcherTimer();
		/// <summary>
		/// Last accepted search text, at most 30 characters, put back when the input grows past
		/// that limit.
		/// </summary>
		private string LastSearchEntry = "";
		/// <summary>
		/// Static, so every SearchWindow instance shares one results panel; gotoCart also reads it
		/// through the class name.
		/// </summary>
		public static StackPanel spResults = new StackPanel();

		public SearchWindow(MainWindow win)
		{
			this.InitializeComponent();
			this.kbScreenKeyboard.KeyboardReturn += KbScreenKeyboard_KeyboardReturn;
			this.winMain = win;
			// updateUI reads winMain.camKioskCamera, so it must run after winMain is assigned.
			this.updateUI();
			focusTimer.Interval = new TimeSpan(0, 0, 0, 1);
			focusTimer.Tick += FocusTimer_Tick;
			focusTimer.Start();
		}

		private void FocusTimer_Tick(object sender, EventArgs e)
		{
			this.tbSearchText.Focus();
		}

		public void updateUI()
		{
			this.tbSearchText.Focus();
			this.tbSearchText.Text = "";
			this.ctCamera.Content = null;
			// The camera control belongs to the main window and is handed to this screen's content
			// control each time the UI is refreshed.
			this.ctCamera.Content = this.winMain.camKioskCamera;
			clearSearchResults();
			this.UpdateLayout();
            kbScreenKeyboard.ResetKeys();
		}

        private void KbScreenKeyboard_KeyboardReturn(object sender, KeypadReturn e)
        {
            tbSearchText.Focus();
        }
		    private void gotoScreen(WindowOperationArgs args)
		    {
			  // go to the screen that was passed in, updating UI as needed.
			    if (this.changeScreen != null)
			    {
				    this.changeScreen(this, args);
			   }
		    }

		    #region Event handlers
		private void tbSearchText_KeyUp(object sender, KeyEventArgs e)
		{
			// Every key release counts as kiosk activity for the main window's global timer, even
			// when the text does not change.
			this.winMain.ResetGlobalTimer();
			this.updateSearchResults();
		}

		private void updateSearchResults()
		{
			// Example: "a" empties the panel, "ab" searches, and a 31st character restores the
			// previous 30-character entry, puts the caret at its end and runs no new search.
			if (this.tbSearchText.Text.Length > 1)
			{
				if (this.tbSearchText.Text.Length <= 30) // maximum 30 characters in the search text
				{
					this.populateSearchResults();
					this.LastSearchEntry = this.tbSearchText.Text;
				}
				else
				{
					this.tbSearchText.Text = this.LastSearchEntry;
					this.tbSearchText.SelectionStart = this.tbSearchText.Text.Length;
				}
			}
			else
			{
				spResults.Children.Clear();
			}
		}

		private void btnHome_Click(object sender, RoutedEventArgs e)
		{
			if (this.EndSession != null)
			{
				this.EndSession(this, EventArgs.Empty);
			}
		}

		private void btnCartCheckout_Click(object sender, RoutedEventArgs e)
		{
			this.gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
		}

		private void btnLoyalty_Click(object sender, RoutedEventArgs e)
		{
			this.gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REQUEST));
		}

		private void btnClearText_Click(object sender, RoutedEventArgs e)
		{
			this.clearSearchResults();
		}
		#endregion Event Handlers

		#region Event delegates

		private void populateSearchResults()
		{
			// Handlers are removed before the old popups are dropped, so discarded popups no
			// longer lead to gotoCart.
			foreach (SearchResultControl.SearchResultPopup item in spResults.Children)
			{
				item.SearchProductSelected_Clicked -= P_SearchProductSelected_Clicked;
			}

			spResults.Children.Clear();

			// Matching upper-cases both sides, so it is a case-insensitive substring test against
			// the product name.
			List<KioskUI.Types.KioskPlanogramProduct> filteredProducts = this.winMain.Products.Where(
				x => x.Product.Name.ToUpper().Contains(this.tbSearchText.Text.ToUpper())).ToList();

			List<TemperatureReading> tempReadings = this.winMain.sensorBoard.GetTemperatures(); // Get the temperature readings

			// Build up list of search results from the filtered products
			foreach (KioskUI.Types.KioskPlanogramProduct product in filteredProducts)
			{

				// A product with AreaId 0 never matches a reading, so it falls to the no-reading
				// branch; FirstOrDefault gives null when no area matches.
				TemperatureReading areaReading = tempReadings.Where(x => product.AreaId != 0 && x.AreaId == product.AreaId).FirstOrDefault();

				// If the product found has a Temp reading then the system is using sensorboard before processing it adjust the display accordingly
				if (areaReading != null)
				{
					// If this is a shutdown type area then no next step is shown.
					if (areaReading.IsShutdown)
					{
						// Passes false as the last argument and subscribes no handler, so this
						// popup never starts the move to the cart.
						spResults.Children.Add(new SearchResultControl.SearchResultPopup(product.Product.Name, product.Product.ID, product.Product.Barcodes, product.Price, false));
					}
					else
					{
						SearchResultControl.SearchResultPopup sresult = new SearchResultControl.SearchResultPopup(product.Product.Name, product.Product.ID, product.Product.Barcodes, product.Price, true);
						sresult.SearchProductSelected_Clicked += P_SearchProductSelected_Clicked;
						spResults.Children.Add(sresult);
					}
				}
				else
				{
					SearchResultControl.SearchResultPopup sresult = new SearchResultControl.SearchResultPopup(product.Product.Name, product.Product.ID, product.Product.Barcodes, product.Price, true);
					sresult.SearchProductSelected_Clicked += P_SearchProductSelected_Clicked;
					spResults.Children.Add(sresult);
				}
			}

			this.svSearchResults.Content = spResults;
			// Each new search shows the results from the top of the list.
			this.svSearchResults.ScrollToHome();
		}

		public void P_SearchProductSelected_Clicked(object sender, RoutedEventArgs e)
		{
			gotoCart();
		}

		public void btnProductSearch_Click(object sender, RoutedEventArgs e)
		{

		}

		private void gotoCart()
		{
            // Every popup is scanned, not only the one clicked, so counts set on several results
            // are all added in one pass.
            foreach (SearchResultControl.SearchResultPopup result in SearchWindow.spResults.Children)
            {
                if (result.ProductCount > 0)
                {
                    KioskUI.Types.KioskPlanogramProduct planProd = this.winMain.Products.Where(y => y.Product.ID == result.ProductID).FirstOrDefault();
                    KioskUI.Types.ShoppingListItem cartItem = this.winMain.CurrentShoppingCart.Where(r => r.CartItem.Product.ID == planProd.Product.ID).FirstOrDefault();

                    // Built for every counted popup, but added to the cart as its own entry only
                    // when the product is not already in the cart.
                    KioskUI.Types.ShoppingListItem newItem = new KioskUI.Types.ShoppingListItem(result.ProductCount, planProd);
                    if (cartItem == null)
                    {
                        this.winMain.addItemToCart(newItem);
                    }
                    else if (cartItem.Quantity < this.winMain.MaxDuplicatesInCart)
                    {
                        cartItem.setNewQuantity(Math.Min(cartItem.Quantity + newItem.Quantity, this.winMain.MaxDuplicatesInCart));
                    }
                }
            }

            this.gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.SHOPPING_CART));
        }


		/// <summary>
		/// Also used by the clear-text button; it detaches handlers as populateSearchResults does
		/// before emptying the shared panel.
		/// </summary>
		public void clearSearchResults()
		{
			this.tbSearchText.Text = "";
			foreach (SearchResultControl.SearchResultPopup item in spResults.Children)
			{
				item.SearchProductSelected_Clicked -= P_SearchProductSelected_Clicked;
			}

			spResults.Children.Clear();
		}
		#endregion Event delegates
	}
}
