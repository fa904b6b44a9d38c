using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using NLog;
using SearchResultControl;
using SeltaDor;
using KioskUI.Types;

namespace KioskUI
{
    /// <summary>  
    /// ShoppingCart Class
    /// Interaction logic for ShoppingCart.xaml
    /// </summary>
    public partial class ShoppingCart : System.Windows.Window
    {
        /// <summary>
        /// Logger Instance
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This Classes MainWindow
        /// </summary>
        public MainWindow winMain;

        /// <summary>
        /// This Classes StackPanel for the shopping cart being displayed on the user interface.  
        /// </summary>
        private StackPanel cartPanel = new StackPanel();

        /// <summary>
        /// number counter for the number of items in the cart
        /// </summary>
        private int runningCount;

        /// <summary>
        /// string conversion of the KioskFee amount in pennies
        /// </summary>
        private string fee = "";

        /// <summary>
        /// decimal value of the KioskFee
        /// </summary>
        private double feeVal;

        /// <summary>
        /// tax amount on the Kiosk Fee
        /// </summary>
        private double feeTaxVal;

        /// <summary>
        /// Total amount of tax for the transaction
        /// </summary>
        private double tax;

        /// <summary>
        /// Event that is inititaed on Endession of the Window
        /// </summary>
        public event System.EventHandler<EventArgs> EndSession;

        /// <summary>
        /// Event That Can Fire to Change the Screen
        /// </summary>
        public event EventHandler<WindowOperationArgs> changeScreen;

        /// <summary>
        /// Constructor for the ShoppingCart Class
        /// </summary>
        /// <param name="win"></param>
        public ShoppingCart(MainWindow win)
        {
            // Must run before updateUI, which reads named controls that exist only after this
            // call.
            InitializeComponent();
            // Set before updateUI, which reads cart, camera and logo from the main window.
            winMain = win;
            updateUI();
        }

        /// <summary>
        /// Method to perform UI Updating
        /// </summary>
        public void updateUI()
        {
            AdjustCartHeader();
            listCartProducts();

            // set the camera content 
            ctCamera.Content = null;
            ctCamera.Content = winMain.camKioskCamera;

            //Set background picture
            rectLogo.Fill = winMain.logo;

            this.UpdateLayout();
        }

        #region Navigation Events

        /// <summary>
        /// Method to handle application changing screens for the UI changes
        /// </summary>
        /// <param name="args"></param>
        private void gotoScreen(WindowOperationArgs args)
        {
            // With no subscriber, navigation requests are silently dropped.
            if (changeScreen != null)
                changeScreen(this,args);
        }

        /// <summary>
        /// ProductSearch Button Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnProductSearch_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PRODUCT_SEARCH));
        }

        /// <summary>
        /// CartCheckout Button Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCartCheckout_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Home Button Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // Home ends the session instead of asking for the HOME screen.
            if (EndSession != null)
                EndSession(this, EventArgs.Empty);
        }

        /// <summary>
        /// Loyalty Button Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLoyalty_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REQUEST));
        }

        #endregion Navigation Events

        #region Cart Management

        /// <summary>
        /// Method to adjust the shopping cart header to look appropriately for the xml setting to display quantities
        /// </summary>
        private void AdjustCartHeader()
        {
            // Hidden, not Collapsed, keeps the header spacing. Without quantities only one price
            // per row shows, so the last column is relabelled.
            if (winMain.CartProductsShowQuantity)
            {
                lblProductPrice.Visibility = System.Windows.Visibility.Visible;
                lblProductQuantity.Visibility = System.Windows.Visibility.Visible;
                lblProductTotal.Content = "Total";
            }
            else
            {
                lblProductPrice.Visibility = System.Windows.Visibility.Hidden;
                lblProductQuantity.Visibility = System.Windows.Visibility.Hidden;
                lblProductTotal.Content = "Price";
            }
        }

        /// <summary>
        /// Method to list cart products onto the display for the Shopping Cart
        /// </summary>
        public void listCartProducts()
        {
            // Handlers are detached before the rows are dropped, so removed rows cannot keep
            // calling into this window or be counted twice on rebuild.
            foreach (object item in cartPanel.Children)
            {
                if (item.GetType() == typeof(ShoppingCartListItem))
                {
                    (item as ShoppingCartListItem).ItemAmountChanged -= Item_AmountChanged;
                }
                else if (item.GetType() == typeof(ShoppingCartListItemNoQty))
                {
                    (item as ShoppingCartListItemNoQty).ItemAmountChanged -= Item_AmountChanged;
                }
            }
            cartPanel.Children.Clear();

            foreach (ShoppingListItem prod in winMain.CurrentShoppingCart)
            {
                if (winMain.CartProductsShowQuantity)
                {
                    ShoppingCartListItem shoppingitem = new ShoppingCartListItem(prod.CartItem.Product.Name, prod.Quantity,
                                                                                 prod.CartItem.Price, prod.CartItem.Product.ID);
                    cartPanel.Children.Add(shoppingitem);

                    shoppingitem.ItemAmountChanged += Item_AmountChanged;
                }
                else
                {
                    // Without quantities each unit gets its own row with count 1. A quantity of 1,
                    // 0 or less still yields exactly one row.
                    int q = prod.Quantity;

                    if (q > 1)
                    {
                        while (q > 0)
                        {
                            ShoppingCartListItemNoQty shoppingItem = new ShoppingCartListItemNoQty(prod.CartItem.Product.Name, 1, prod.CartItem.Price, prod.CartItem.Product.ID);
                            cartPanel.Children.Add(shoppingItem);

                            shoppingItem.ItemAmountChanged += Item_AmountChanged;

                            q--;
                        }
                    }
                    else
                    {
                        ShoppingCartListItemNoQty shoppingItem = new ShoppingCartListItemNoQty(prod.CartItem.Product.Name, 1, prod.CartItem.Price, prod.CartItem.Product.ID);
                        cartPanel.Children.Add(shoppingItem);

                        shoppingItem.ItemAmountChanged += Item_AmountChanged;
                    }
                }
            }

            // Must run before the Pay Now check, because runningCount is set there.
            UpdateCart();
            svSelectedProducts.Content = cartPanel;

            if (runningCount > 0)
                btnPayNow.Visibility = System.Windows.Visibility.Visible;
            else
                btnPayNow.Visibility = System.Windows.Visibility.Hidden;

            // Keeps the newest rows in view.
            svSelectedProducts.ScrollToEnd();
            winMain.checkCart();
        }

        /// <summary>
        /// Method to handle an amount changed in a shopping cart list item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_AmountChanged(object sender, ShoppingCartItemEventArgs e)
        {
            // Rows map to cart entries by product ID, and only the first match is used. With no
            // match nothing changes, but the empty-cart check below still runs.
            ShoppingListItem product = winMain.CurrentShoppingCart.FirstOrDefault<ShoppingListItem>(y => y.CartItem.Product.ID == e.ItemID);

            if (product != null)
            {
                if (e.ItemCount > product.Quantity)
                {
                    product.setNewQuantity(e.ItemCount);

                    // this occurs when the items show quantity in the cart is turned off, the item is not actually added to the cart until the count button is clicked but the UI 
                    // item is created 
                    if (!winMain.CartProductsShowQuantity)
                    {
                        AddToCart(product);
                    }

                    winMain.RunningTotal += product.CartItem.Price;
                    runningCount++;
                    tax += product.CartItem.TaxAmount;
                }
                else if (e.ItemCount < product.Quantity)
                {
                    if (winMain.CartProductsShowQuantity)
                    {
                        if (e.ItemCount > 0)
                        {
                            product.setNewQuantity(e.ItemCount);
                        }
                        else
                        {
                            winMain.removeItemFromCart(product);
                        }
                    }
                    else
                    {
                        // Here each row is one unit, so a decrease removes exactly one unit,
                        // whatever ItemCount says.
                        if (product.Quantity > 1)
                        {
                            product.setNewQuantity(product.Quantity - 1);
                        }
                        else
                        {
                            winMain.removeItemFromCart(product);
                        }
                    }
                    // Runs after the cart entry has changed, so the empty-cart test inside sees
                    // the new state.
                    RemoveFromCart(sender, product, e.ItemCount);
                }

                UpdateCart();
                winMain.checkCart();
                winMain.ResetGlobalTimer();

            }
            // kick back only if the cart is empty at this point, could happen on a quantityUp then a quantity down
            if (winMain.CurrentShoppingCart.Count <= 0)
            {
                gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
            }
        }

        /// <summary>
        /// Method to add a product to the Cart, ShoppingCartListItem
        /// </summary>
        /// <param name="product"></param>
        private void AddToCart(ShoppingListItem product)
        {
            // Only called when quantities are hidden, so the row always starts at 1.
            int iQty = winMain.CartProductsShowQuantity ? product.Quantity : 1;

            ShoppingCartListItem newItem = new ShoppingCartListItem(product.CartItem.Product.Name, iQty, product.CartItem.Price, product.CartItem.Product.ID);
            newItem.ItemAmountChanged += Item_AmountChanged;
            cartPanel.Children.Add(newItem);
        }

        /// <summary>
        /// Method to remove an item from the cart
        /// </summary>
        /// <param name="item"></param>
        /// <param name="product"></param>
        /// <param name="count"></param>
        private void RemoveFromCart(object item, ShoppingListItem product, int count)
        {
            if (item.GetType() == typeof(ShoppingCartListItem))
            {
                ShoppingCartListItem itemSelected = item as ShoppingCartListItem;
                // A quantity row stays until its count drops below 1. A no-quantity row is one
                // unit and is always removed.
                if (count < 1)
                {
                    itemSelected.ItemAmountChanged -= Item_AmountChanged;
                    cartPanel.Children.Remove(itemSelected);
                }
            }
            else if (item.GetType() == typeof(ShoppingCartListItemNoQty))
            {
                ShoppingCartListItemNoQty itemSelected = item as ShoppingCartListItemNoQty;
                itemSelected.ItemAmountChanged -= Item_AmountChanged;
                cartPanel.Children.Remove(itemSelected);
            }

            // Emptying the cart ends the session and plays the cancel sound.
            if(winMain.CurrentShoppingCart.Count() <= 0)
            {
                if (EndSession != null)
                    EndSession(this, EventArgs.Empty);

                winMain.PlaySound(new SoundPlayArgs(Sound.TRANSACTION_CANCELED));
            }
        }

        /// <summary>
        /// Method to Update the cart for totals etc
        /// </summary>
        private void UpdateCart()
        {
            // clear running totals
            winMain.RunningTotal = 0;
            // All totals are rebuilt from CurrentShoppingCart on every call, so values changed
            // elsewhere between calls are overwritten here.
            winMain.KioskFeeTax = 0;
            runningCount = 0;

            // set the fee and fee tax
            fee = winMain.KioskFee.ToString();
            // KioskFee is in pennies, so 150 becomes 1.50.
            feeVal = (double)winMain.KioskFee / 100.0;
            feeTaxVal = 0;

            // clear tax
            tax = 0;            

            // clear grand totals
            winMain.GrandTotal = 0;
            winMain.GrandTotalWithKioskFee = 0;

            double taxTotal;

            // calculate total
            foreach (ShoppingListItem item in winMain.CurrentShoppingCart)
            {
                winMain.RunningTotal += (item.Quantity * item.CartItem.Price);
                runningCount += item.Quantity;
                tax += item.Quantity * item.CartItem.TaxAmount;
            }

            // The fee is taxed at the highest rate among cart items. An empty cart gives 0.
            taxTotal = winMain.CurrentShoppingCart.Select(x => x.CartItem.TaxRate).OrderByDescending(x => x).FirstOrDefault();

            // Fee tax in cents. It is rounded to two places first, then scaled. For example, a
            // 2.00 fee at rate 0.1 gives 0.20, stored as 20.
            winMain.KioskFeeTax = Math.Round(feeVal * taxTotal, 2, MidpointRounding.AwayFromZero).DollarsToCents();
            // The payment side gets this fee tax, in cents, through AuthFee and creditFinalizePayment
            // (KioskFee + KioskFeeTax); no credit handler holds a KioskFeeTax of its own.

            feeTaxVal = (double)winMain.KioskFeeTax / 100.0;
            // The displayed tax includes the fee's tax.
            tax += feeTaxVal;

            if (runningCount > 0)
            {
                // Inserts the decimal point into the penny string. For example, 150 becomes
                // "$1.50", 25 becomes "$0.25" and 5 becomes "$0.05".
                if (winMain.KioskFee > 99)
                {
                    tbKioskFee.Text = "$" + fee.Substring(0, fee.Length - 2) + "." + fee.Substring(fee.Length - 2);
                }
                else if (winMain.KioskFee > 9)
                {
                    tbKioskFee.Text = "$0." + fee;
                }
                else
                {
                    tbKioskFee.Text = "$0.0" + fee;
                }
            }
            else
            {
                tbKioskFee.Text = "$0.00";
                // With nothing in the cart no fee is charged, so the grand total below is items
                // plus tax only.
                feeVal = 0;
            }

            tbSubtotal.Text = SeltaDor.CurrencyUtilities.FormatAmount(winMain.RunningTotal);

            taxTotal = tax;
            tbTax.Text = SeltaDor.CurrencyUtilities.FormatAmount(taxTotal);

            // The fee tax is taken back out, so this total holds items plus item tax only. The
            // next total adds the fee and keeps the fee tax. For example, items 10.00, item tax
            // 0.80, fee 2.00 and fee tax 0.20 give 10.80 and 13.00.
            winMain.GrandTotal = winMain.RunningTotal + taxTotal - feeTaxVal;
            winMain.GrandTotalWithKioskFee = winMain.RunningTotal + taxTotal + feeVal;

            // {0:C} formats with the current culture's currency settings.
            logger.Info("Calculated Grand Total: {0:C} - Detect calculated amount on cart without kiosk fee", winMain.GrandTotal);
            logger.Info("Calculated Grand Total: {0:C} - Detect calculated amount on cart with kiosk fee", winMain.GrandTotalWithKioskFee);

            tbTotal.Text = SeltaDor.CurrencyUtilities.FormatAmount(winMain.GrandTotalWithKioskFee);

            tbTotalItemsInCart.Text = runningCount.ToString();
        }

        /// <summary>
        /// Method to handle a pay now event 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPayNow_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PAYMENT_SELECT, PaymentMode.CARDS_ONLY));
        }

        #endregion Cart Management

    }
}
