using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NLog;
using KioskUI.Types;
using SeltaDor;
using VEDEXEngine;
using SearchResultControl;

namespace KioskUI
{
    /// <summary>
    /// A Kiosk Shopping cart implementation
    /// </summary>
    public partial class ShoppingCart : Window
    {

        private StackPanel cartPanel = new StackPanel();
        public MainWindow winMain;
        private int runningCount = 0;
        private double feeVal = 0.0;
        private double feeTaxVal = 0.0;
        private String fee = "";
        private double tax = 0.0;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A custom change screen event
        /// </summary>
        public event EventHandler<WindowOperationArgs> changeScreen;
        /// <summary>
        /// A custom end session event
        /// </summary>
        public event EventHandler<EventArgs> EndSession;
        /// <summary>
        /// Shopping cart constructor
        /// </summary>
        /// <param name="win"></param>
        public ShoppingCart(MainWindow win)
        {
            InitializeComponent();
            winMain = win;
            // Reads winMain's cart, camera and logo straight away, so win must already hold them
            // when this window is built.
            this.updateUI();
        }

        /// <summary>
        /// Updates the ui
        /// </summary>
        public void updateUI()
        {
            AdjustCartHeader();
            listCartProducts();

            //Update camera controll
            this.ctCamera.Content = null;
            // Cleared first so that assigning the same camera instance again is still seen as a
            // change.
            this.ctCamera.Content = winMain.camKioskCamera;

            //Update Logo
            this.rectLogo.Fill = winMain.logo;
            this.UpdateLayout();
        }
        /// <summary>
        /// Fires the event to change to a different window
        /// </summary>
        /// <param name="args"></param>
        private void gotoScreen(WindowOperationArgs args)
        {
            // With no subscriber the request is dropped.
            if (changeScreen != null)
                this.changeScreen(this, args);
        }
        /// <summary>
        /// Switches back to the product search window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnProductSearch_Click(object sender, RoutedEventArgs e)
        {
            this.gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PRODUCT_SEARCH));

        }

        private void btnCartCheckout_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// A Button that send the application to the landing window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            if (EndSession != null)
                this.EndSession(this, EventArgs.Empty);
        }

        /// <summary>
        /// A button that switches the app to Loyalty window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLoyalty_Click(object sender, RoutedEventArgs e)
        {
            this.gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.LOYALTY_REQUEST));

        }

        /// <summary>
        /// Adjusts headers if we are showing quantities
        /// </summary>
        private void AdjustCartHeader()
        {
            if (winMain.CartProductsShowQuantity)
            {
                this.lblProductPrice.Visibility = System.Windows.Visibility.Visible;
                this.lblProductQuantity.Visibility = System.Windows.Visibility.Visible;
                this.lblProductTotal.Content = "Total";
            }
            else
            {
                // Hidden rather than Collapsed keeps the header columns in place. The last column
                // reads Price since each row is a single unit.
                this.lblProductPrice.Visibility = System.Windows.Visibility.Hidden;
                this.lblProductQuantity.Visibility = System.Windows.Visibility.Hidden;
                this.lblProductTotal.Content = "Price";
            }
        }

        /// <summary>
        /// A standard function that shows the selected product(s) to the customer
        /// </summary>
        public void listCartProducts()
        {

            //detach our event handler
            foreach (var c in cartPanel.Children)
            {

                // Exact type match. Rows are unsubscribed before Clear so discarded rows no longer
                // call Item_AmountChanged.
                if (c.GetType() == typeof(ShoppingCartListItem))
                {
                    ((ShoppingCartListItem)c).ItemAmountChanged -= Item_AmountChanged;
                }
                else if (c.GetType() == typeof(ShoppingCartListItemNoQty))
                {
                    ((ShoppingCartListItemNoQty)c).ItemAmountChanged -= Item_AmountChanged;
                }

            }

            cartPanel.Children.Clear();

            // Quantity mode gives one row per cart entry. Otherwise an entry of quantity 3 becomes
            // three rows of quantity 1, and a quantity of 1 or less still gets one row.
            foreach (ShoppingListItem product in winMain.CurrentShoppingCart)
            {


                //Update item names
                if (winMain.CartProductsShowQuantity)
                {


                    ShoppingCartListItem item = new ShoppingCartListItem(product.CartItem.Product.Name, product.Quantity, product.CartItem.Price, product.CartItem.Product.ID);
                    cartPanel.Children.Add(item);
                    item.ItemAmountChanged += Item_AmountChanged;
                }
                else
                {
                    //pull out multiple quantities, and show them individually expecting that is what the customer expects if the config is set for no quantity
                    int qty = product.Quantity;

                    //just checking because the number should be 1 or more anyway
                    if (qty > 1)
                    {
                        for (; qty > 0; qty--)
                        {
                            ShoppingCartListItemNoQty item1 = new ShoppingCartListItemNoQty(product.CartItem.Product.Name, 1, product.CartItem.Price, product.CartItem.Product.ID);
                            cartPanel.Children.Add(item1);
                            item1.ItemAmountChanged += Item_AmountChanged;
                        }

                    }
                    else
                    {
                        ShoppingCartListItemNoQty item1 = new ShoppingCartListItemNoQty(product.CartItem.Product.Name, 1, product.CartItem.Price, product.CartItem.Product.ID);
                        cartPanel.Children.Add(item1);
                        item1.ItemAmountChanged += Item_AmountChanged;
                    }

                }

            }

            // Must run before the Pay Now check, which reads the runningCount set here.
            UpdateCart();
            this.svSelectedProducts.Content = cartPanel;
            //Show if totals is greater than 0
            btnPayNow.Visibility = (runningCount > 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // Brings the last listed row into view.
            this.svSelectedProducts.ScrollToEnd();

            //Make sure the ability to empty cart is avaliable
            winMain.checkCart();
        }

        /// <summary>
        /// A standard funtion when the quantity decreases the the reverse would be to call the add to cart item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_AmountChanged(object sender, ShoppingCartItemEventArgs e)
        {
            //Get product from cart
            ShoppingListItem product = winMain.CurrentShoppingCart.FirstOrDefault(y => y.CartItem.Product.ID == e.ItemID);

            // Only the first cart entry with a matching product ID is changed. With no match
            // nothing is recalculated, but an empty cart still leads home below.
            if (product != null)
            {

                // In no-quantity mode each increase adds one more row through AddToCart.
                if (e.ItemCount > product.Quantity)
                {

                    product.setNewQuantity(e.ItemCount);



                    //now we need to loop it let us add quantities coming through one at a time if quantity is not turned off
                    if (!winMain.CartProductsShowQuantity)
                        AddToCart(product);

                    // UpdateCart below recomputes these running figures from the cart.
                    winMain.RunningTotal = winMain.RunningTotal + product.CartItem.Price;
                    runningCount++;
                    tax = tax + product.CartItem.TaxAmount;
                }
                else if (e.ItemCount < product.Quantity)
                {
                    // Quantity mode takes the new count directly and removes the entry at 0 or
                    // below. No-quantity mode drops exactly one unit per event, whatever ItemCount
                    // says.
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
                        if (product.Quantity > 1)
                        {
                            product.setNewQuantity(product.Quantity - 1);
                        }
                        else
                        {
                            winMain.removeItemFromCart(product);
                        }
                    }

                    //remove product from our selected product list
                    this.RemoveFromCart(sender, product, e.ItemCount);

                }

                //Update the cart
                this.UpdateCart();

                //Make sure the ability to empty cart is avaliable
                winMain.checkCart();

                //globaltimmer is reset again if not recalculated in case customer is quickly udpating other fields
                winMain.ResetGlobalTimer();

            }

            // If RemoveFromCart already raised EndSession for an empty cart, the HOME screen
            // change is requested as well.
            if (winMain.CurrentShoppingCart.Count <= 0)
            {
                this.gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
            }

        }

        /// <summary>
        /// A standard function that adds a item to the cart
        /// </summary>
        /// <param name="product"></param>
        private void AddToCart(ShoppingListItem product)
        {

            // The row shows the whole quantity in quantity mode; otherwise it stands for a single
            // unit.
            int qty = (winMain.CartProductsShowQuantity) ? product.Quantity : 1;

            ShoppingCartListItem item = new ShoppingCartListItem(product.CartItem.Product.Name, qty, product.CartItem.Price, product.CartItem.Product.ID);
            item.ItemAmountChanged += Item_AmountChanged;

            cartPanel.Children.Add(item);

        }

        /// <summary>
        /// A standard function that removes a item from the cart
        /// </summary>
        /// <param name="item"></param>
        /// <param name="product"></param>
        /// <param name="count"></param>
        private void RemoveFromCart(object item, ShoppingListItem product, int count)
        {

            // A quantity row is removed only when its count drops below 1, otherwise it stays. A
            // no-quantity row stands for one unit and is always removed.
            if (item.GetType() == typeof(ShoppingCartListItem))
            {
                ShoppingCartListItem product_selected = item as ShoppingCartListItem;

                if (count < 1)
                {
                    product_selected.ItemAmountChanged -= this.Item_AmountChanged;
                    this.cartPanel.Children.Remove(product_selected);
                }

            }
            else if (item.GetType() == typeof(ShoppingCartListItemNoQty))
            {
                ShoppingCartListItemNoQty product_selected = item as ShoppingCartListItemNoQty;

                //we remove 1 at a time when removing from car
                product_selected.ItemAmountChanged -= this.Item_AmountChanged;
                this.cartPanel.Children.Remove(product_selected);
            }



            //if zero items in cart, lets start over
            if (winMain.CurrentShoppingCart.Count() <= 0)
            {
                // EndSession is raised before the cancel sound plays.
                if (EndSession != null)
                    this.EndSession(this, EventArgs.Empty);

                winMain.PlaySound(new SoundPlayArgs(Sound.TRANSACTION_CANCELED));
            }

        }


        private void UpdateCart()
        {

            // Every total is rebuilt from CurrentShoppingCart on each call, so anything added to
            // these fields earlier is replaced.
            winMain.RunningTotal = 0;

            winMain.KioskFeeTax = 0;
            runningCount = 0;

            fee = winMain.KioskFee.ToString();

            // KioskFee is held in cents, so 150 becomes 1.50 here.
            feeVal = (winMain.KioskFee / 100.0);
            
            feeTaxVal = 0.0;
            tax = 0;
            winMain.GrandTotal = 0.0;
            winMain.GrandTotalWithKioskFee = 0.0;

            foreach (ShoppingListItem item in winMain.CurrentShoppingCart)
            {

                // Each entry counts Quantity times its unit price and unit tax.
                winMain.RunningTotal = winMain.RunningTotal + (item.Quantity * item.CartItem.Price);
                runningCount = runningCount + item.Quantity;

                tax = tax + (item.Quantity * item.CartItem.TaxAmount);
            }

            //get the highest tax rate in the cart for the purpose of calculating the tax on the kiosk fee
            var maxTaxlist = winMain.CurrentShoppingCart.Select(x => x.CartItem.TaxRate).OrderByDescending(x => x);
            // FirstOrDefault gives 0 on an empty cart, so the fee then carries no tax. Otherwise
            // the whole fee is taxed at the single highest item rate in the cart.
            double maxTax2 = maxTaxlist.FirstOrDefault();

            //calculate the tax on the fee
            winMain.KioskFeeTax = (int)((Math.Round(feeVal * maxTax2, 2, MidpointRounding.AwayFromZero) * 100));

            // KioskFeeTax is the fee tax rounded half away from zero to whole cents. For example,
            // a 1.50 fee at rate 0.0825 gives 0.12375, stored as 12, so this is 0.12.
            feeTaxVal = winMain.KioskFeeTax / 100.0;

            // The shown tax is item tax plus the tax on the fee.
            tax = tax + feeTaxVal;

            if (runningCount > 0)
            {
                // The fee is built from its cent digits rather than formatted as a number: 150
                // gives $1.50, 25 gives $0.25 and 5 gives $0.05.
                if (winMain.KioskFee > 99)
                {
                    this.tbKioskFee.Text = "$" + fee.Substring(0, fee.Length - 2) + "." + fee.Substring(fee.Length - 2);

                }
                else if (winMain.KioskFee > 9)
                {
                    this.tbKioskFee.Text = "$0." + fee;
                }
                else
                {
                    this.tbKioskFee.Text = "$0.0" + fee;
                }
            }
            else
            {
                // With no units counted, feeVal is cleared so GrandTotalWithKioskFee leaves the
                // fee out.
                this.tbKioskFee.Text = "$0.00";
                feeVal = 0;
            }


            this.tbSubtotal.Text = CurrencyUtilities.FormatAmount(winMain.RunningTotal);

            double totalTax = tax;

            this.tbTax.Text = CurrencyUtilities.FormatAmount(totalTax);

            //this is the actual total to be charged, we keep the kiosk fee as a separate field to add at the database level so it never factors in 
            //inventory
            winMain.GrandTotal = winMain.RunningTotal + totalTax - feeTaxVal;

            // tax already holds feeTaxVal, so this is subtotal, item tax, fee tax and fee
            // together. For example, subtotal 10.00, item tax 0.80, fee 1.50 and fee tax 0.12 give
            // 12.42, while GrandTotal gives 10.80.
            winMain.GrandTotalWithKioskFee = winMain.RunningTotal + totalTax + feeVal;

            logger.Info("Calculated Grand Total: {0:C} - Detect calculated amount on cart without kiosk fee", winMain.GrandTotal);

            logger.Info("Calculated Grand Total: {0:C} - Detect calculated amount on cart with kiosk fee", winMain.GrandTotalWithKioskFee);

            this.tbTotal.Text = CurrencyUtilities.FormatAmount(winMain.GrandTotalWithKioskFee);

            //now update the UI
            this.tbTotalItemsInCart.Text = runningCount.ToString();


        }


        private void btnPayNow_Click(object sender, RoutedEventArgs e)
        {
            // From this screen, payment is limited to cards.
            this.gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.PAYMENT_SELECT, PaymentMode.CARDS_ONLY));
        }
    }
}
