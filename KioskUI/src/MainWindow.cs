/*
 * Handles the kiosk main window's session timeout, short-lived popups, email and printed receipts,
 * the webcam preview and page changes. GlobalTimerComplete resets the bill validator and modes,
 * empties any cart, and returns to the HOME page through showWindow, which runs page changes on
 * the UI thread. The message and payment popups are kept in fields where null means none is open,
 * and each is closed later by an async delay method that clears the field again. sendMail and
 * handlePrinter go through CurrentShoppingCart the same way and work out subtotal, tax and kiosk
 * fee with the same formulas. The camera methods share camKioskCamera and its ctCamera host, and
 * DisplayCameraError puts an error image in the host when setup or capture fails.
 */
namespace KioskUI
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Microsoft.Expression.Encoder.Devices;
    using NLog;
    using Talmemex.FinancialManagement;
    using SeltaDor;
    using VEDEXEngine;
    using WebcamControl;
    using Brushes = System.Drawing.Brushes;
    using Color = System.Drawing.Color;
    using FontFamily = System.Drawing.FontFamily;
    using FontStyle = System.Drawing.FontStyle;

    public partial class MainWindow : Window
    {
        public void SetReceiptTimer()
        {
            // TimerDone ends the receipt screen once timerTime reaches ReceiptTimeout, so counting
            // from zero keeps the screen ReceiptTimeout seconds after a print, send or cancel.
            timerTime = 0;
        }

        /// <summary>
        /// Runs when the session timer expires: it restarts the timer, hands back the bill and
        /// stops the validator, leaves cash-refill and escrow modes and closes the media player.
        /// While configuration pages are in view it stops there, so the cart and current page are
        /// left as they are.
        /// </summary>
        public void GlobalTimerComplete()
        {
            ResetGlobalTimer();
            RejectBill();
            DisableValidator();
            CashRefillMode = false;
            EscrowMode = false;

            VEMediaPlayer.Close();
            if (ConfigPagesInView == false)
            {
                // An empty cart goes straight to HOME. A non-empty cart is emptied and logged
                // first, and the credit handler is put back to AUTHORIZE mode whatever mode it was
                // in, such as REPLENISH.
                if (CurrentShoppingCart.Count() > 0)
                {
                    creditHandler.Mode = OperationMode.AUTHORIZE;
                    if (CurrentDisplayMode == DisplayMode.FREE || CurrentDisplayMode == DisplayMode.RECEIPT)
                    {
                        // Empty cart silently if timer expires on free vend or idle receipt screen.
                        emptyCart();
                        logger.Info("Global Timer has emptied the shopping cart");
                    }
                    else
                    {
                        // Include some audio in the UI alert if the shopping cart is emptied due to
                        // the global timer expiring.
                        emptyCartWithSound();
                        logger.Info("Global Timer has emptied the shopping cart with audio confirmation");
                    }

                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
                }
                else
                {
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.HOME));
                }
            }
        }

        public void ShowMessage(string message)
        {
            // Only one popup is shown at a time: if genericPopupWindow is already set, the new
            // message is dropped, not queued. Invoke runs the body on the UI thread and makes the
            // caller wait until the popup is shown.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (genericPopupWindow == null)
                {
                    genericPopupWindow = new GenericPopup();
                    genericPopupWindow.UpdateUI(message);
                    genericPopupWindow.Topmost = true;
                    genericPopupWindow.Show();
                    // This is called without await. The async method returns at its first await,
                    // so the popup stays up during the three-second delay, and the rest of the
                    // method runs back on the UI thread to close it.
                    CloseShowMessageDialog();
                }
            }));
        }

        private async void CloseShowMessageDialog()
        {
            await Task.Delay(TimeSpan.FromSeconds(3));
            if (genericPopupWindow != null)
            {
                genericPopupWindow.Close();
                // Clearing the field is what lets the next ShowMessage call open a new popup.
                genericPopupWindow = null;
            }
        }

        public void ShowPaymentProcessing()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Uses the same single-window rule as ShowMessage. Here the delayed close also
                // acts as a time limit on the payment.
                if (paymentProcessingWindow == null)
                {
                    paymentProcessingWindow = new PaymentProcessing();
                    paymentProcessingWindow.Show();
                    HandlePaymentProcessingDialog();
                }
            }));
        }

        private async void HandlePaymentProcessingDialog()
        {
            await Task.Delay(TimeSpan.FromSeconds(10));
            // The timeout path runs only if paymentProcessingWindow is still set after ten
            // seconds. Once it runs, ProcessingPayment is cleared and SetKioskOffline is called in
            // both branches.
            if (paymentProcessingWindow != null)
            {
                paymentProcessingWindow.Close();
                paymentProcessingWindow = null;
                ProcessingPayment = false;
                // A REPLENISH while the kiosk is offline goes to the declined page with the
                // offline text. Any other case only logs the timeout.
                if (creditHandler.Mode == OperationMode.REPLENISH && !KioskOnline)
                {
                    string msg = GetMessage("CreditReplenishWasOfflineMessage");
                    // The message is cut to its first 255 characters before it goes into the
                    // declined window. For example, a 300-character text keeps characters 0 to
                    // 254.
                    if (msg.Length > 255)
                    {
                        msg = msg.Substring(0, 255);
                    }

                    creditDeclinedWindow.ShowAddFunds(false);
                    creditDeclinedWindow.SetText("Unable to complete transaction", msg);
                    logger.Info("Credit card was authorized for replenishment but the kiosk went offline");
                    showWindow(new WindowOperationArgs(WindowOperationArgs.Operations.CREDIT_DECLINED));
                }
                else
                {
                    logger.Error("Processing Payment Timed Out");
                }

                SetKioskOffline();
            }
        }

        /// <summary>
        /// Create the email body from the cart and send it to the given address.
        /// </summary>
        /// <param name="recipient">email address to send the receipt to</param>
        public void sendMail(string recipient)
        {
            StringBuilder msgBody = new StringBuilder();//Using StringBuilder instead of String
            double decSubtotal = 0, decKioskFee;
            int totalQty = 0;
            double decTotalTax = 0,
                   decLineItemTotal = 0;

            // The email body is an HTML table with one row per cart item, followed by subtotal,
            // tax, kiosk fee and total rows. A line total is quantity times unit price, so 3 at
            // 1.25 gives 3.75, and tax adds quantity times the item's per-unit TaxAmount.
            msgBody.Append("<style>td{color:gray; text-align:center} th{font-weight:bold} h2{font-weight:bold; color:black}</style>");
            msgBody.Append("<table><tr><th>Product Name</th><th>Quantity</th><th>Price</th><th>Total</th><tr>");

            //Each item in the shopping list is a body row.
            //Increment the decSubtotal with each line
            foreach (Types.ShoppingListItem item in CurrentShoppingCart)
            {
                decLineItemTotal = item.Quantity * item.CartItem.Price;
                msgBody.Append("<tr><td>" + item.CartItem.Product.Name + "</td><td>" + item.Quantity.ToString() + "</td>");
                msgBody.Append("<td>" + CurrencyUtilities.FormatAmount(item.CartItem.Price) + "</td><td>" + CurrencyUtilities.FormatAmount(decLineItemTotal) + "</td></tr>");
                decSubtotal = decSubtotal + decLineItemTotal;
                totalQty = totalQty + item.Quantity;
                decTotalTax = decTotalTax + (item.Quantity * item.CartItem.TaxAmount);
            }

            decKioskFee = 0;
            if (KioskFeeApplied)
            {
                // KioskFee and KioskFeeTax are added and divided by 100, so 150 and 12 give a fee
                // of 1.62. When KioskFeeApplied is false, the fee row shows zero and adds nothing
                // to the total.
                decKioskFee = ((double)KioskFee + (double)KioskFeeTax) / 100;
            }

            msgBody.Append("<tr><td colspan=\"4\"><hr/></td></tr>");
            msgBody.Append("<tr><td colspan=\"3\" style=\"text-align:right\"><h2>Subtotal:</td><td style=\"text-align:left\"><h2>" + CurrencyUtilities.FormatAmount(decSubtotal) + "</h2></td></tr>");
            msgBody.Append("<tr><td colspan=\"3\" style=\"text-align:right\"><h2>Tax:</td><td style=\"text-align:left\"><h2>" + CurrencyUtilities.FormatAmount(decTotalTax) + "</h2></td></tr>");
            msgBody.Append("<tr><td colspan=\"3\" style=\"text-align:right\"><h2>Kiosk Fee:</td><td style=\"text-align:left\"><h2>" + CurrencyUtilities.FormatAmount(decKioskFee) + "</h2></td></tr>");
            msgBody.Append("<tr><td colspan=\"3\" style=\"text-align:right\"><h2>Total:</td><td style=\"text-align:left\"><h2>" + CurrencyUtilities.FormatAmount(decSubtotal + decTotalTax + decKioskFee) + "</h2></td></tr>");
            msgBody.Append("</table>");

            Types.EmailMessage msg = new Types.EmailMessage();

            msg.From = "kioskreceipt@mg.example";
            msg.To = recipient;
            msg.Subject = "Kiosk Receipt";
            msg.Body = msgBody.ToString();

            // Only the popup text depends on KioskOnline. SendEmail is called in both cases, so
            // the send is still tried and its result is only logged.
            if (KioskOnline)
            {
                ShowMessage("Email has been queued, thank you!");
            }
            else
            {
                ShowMessage("Sorry, we are unable to send emails at this time.");
            }

            SendEmail(msg);
        }

        /// <summary>
        /// Send an email in the background of the UI.
        /// </summary>
        /// <param name="msg">The message to send.</param>
        public async void SendEmail(Types.EmailMessage msg)
        {
            // The send runs on a thread-pool thread so the UI is not held up. Because the method
            // is async void, callers cannot await it and do not get exceptions from the send.
            await Task.Run(() =>
            {
                var response = Types.Emailer.SendEmail(msg);

                // A null response is passed over without logging. A status of OK logs success, and
                // any other status logs the response's ErrorMessage.
                if (response != null)
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        logger.Info(string.Format("Email sent to {0} successfully", msg.To));
                    }
                    else
                    {
                        logger.Warn(string.Format("Unable to send email to {0}; Error Description: {1}", msg.To, response.ErrorMessage));
                    }
                }
            });
        }

        public void printReceipt()
        {
            PrintDocument printer = new PrintDocument();

            printer.PrintPage += new PrintPageEventHandler(handlePrinter);
            // Print raises PrintPage, and handlePrinter never sets HasMorePages, so the whole
            // receipt is drawn on one page. ResetGlobalTimer runs only after Print returns.
            printer.Print();

            ResetGlobalTimer();
        }

        /// <summary>
        /// Lays the receipt out in pixel rows. Each row moves startY down by lineOffset (16), and
        /// columns sit at multiples of printCharWidth on a 42-character grid: ITEM at 0, QTY at 22,
        /// PRICE at 26 and TOTAL at 34 characters from xDistance.
        /// </summary>
        private void handlePrinter(Object sender, PrintPageEventArgs e)
        {
            string tempString = "";
            string tempName = "";
            string newName = "";
            double decSubtotal = 0,
                   decTotalTax = 0,
                   decLineItemTotal = 0;
            int totalQty = 0;
            int startX = 0;
            int startY = 10;
            int lineOffset = 16;
            int newNameCount = 0;
            int xDistance = 10;

            // PaperSize is in hundredths of an inch, so this is a page 5.2 inches wide and 100
            // inches long, tall enough for the single page to hold a whole cart.
            e.PageSettings.PaperSize = new PaperSize("ThermalPrinter", 520, 10000);

            using (Font drawFont = new Font(System.Drawing.FontFamily.GenericSansSerif, 8, System.Drawing.FontStyle.Bold, GraphicsUnit.Point))
            {
                SolidBrush drawBrush = new SolidBrush(Color.Black);
                StringFormat drawFormat = new StringFormat();
                drawFormat.Alignment = StringAlignment.Near;
                drawFormat.LineAlignment = StringAlignment.Near;

                startY = 10;
                tempString = LastReceiptTimestamp;
                // Header lines are centered within the 42-character width by the pixel offset from
                // centerString.
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + centerString(tempString, 42), startX + startY, drawFormat);

                startY = startY + lineOffset;
                tempString = "Transaction ID: " + LastTransactionID.ToString();
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + centerString(tempString, 42), startX + startY, drawFormat);

                // Two line offsets leave a blank row before the column headings.
                startY = startY + (lineOffset * 2);
                tempString = "ITEM";
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance, startX + startY, drawFormat);

                tempString = "QTY";
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (22 * printCharWidth), startX + startY, drawFormat);

                tempString = "PRICE";
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (26 * printCharWidth), startX + startY, drawFormat);

                tempString = "TOTAL";
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (34 * printCharWidth), startX + startY, drawFormat);

                startY = startY + lineOffset;
                foreach (Types.ShoppingListItem item in CurrentShoppingCart)
                {
                    decLineItemTotal = item.Quantity * item.CartItem.Price;
                    tempString = item.CartItem.Product.Name;
                    // A name longer than 22 characters would run into the QTY column, so it is
                    // split over two printed lines. Shorter names print on one line with the
                    // figures.
                    if (tempString.Length > 22)
                    {
                        tempName = "";
                        // Words are added with a trailing space until the text passes 22
                        // characters, and newName keeps the last prefix that fit. For "Organic
                        // Sparkling Water Lemon Lime" the prefixes are 8 and 18 characters, and
                        // the third reaches 24 and ends the loop, so newName is "Organic Sparkling
                        // " and newNameCount is 18.
                        String[] sizeSplitName = tempString.Split(' ');
                        foreach (var word in sizeSplitName)
                        {
                            tempName = tempName + word + " ";
                            if (tempName.Length > 22)
                            {
                                break;
                            }
                            else
                            {
                                newName = tempName;
                                newNameCount = newName.Length;
                            }
                        }

                        e.Graphics.DrawString(newName, drawFont, Brushes.Black, xDistance, startX + startY, drawFormat);

                        tempString = item.Quantity.ToString();
                        e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (22 * printCharWidth), startX + startY, drawFormat);

                        tempString = CurrencyUtilities.FormatAmount(item.CartItem.Price);
                        e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (26 * printCharWidth), startX + startY, drawFormat);

                        tempString = CurrencyUtilities.FormatAmount(decLineItemTotal);
                        e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (34 * printCharWidth), startX + startY, drawFormat);

                        startY = startY + lineOffset;

                        // second line.
                        tempString = item.CartItem.Product.Name;
                        tempName = "";
                        // This pass rebuilds the text from the first word. Words up to the
                        // 22-character point set newName to empty, and each word past it is
                        // appended. In the example, newName ends as "Water Lemon Lime " (17
                        // characters), and centering within 18 gives (18 - 17) / 2 = 0 spaces.
                        String[] sizeSplitName2 = tempString.Split(' ');
                        foreach (var word in sizeSplitName2)
                        {
                            tempName = tempName + word + " ";
                            if (tempName.Length > 22)
                            {
                                newName = newName + word + " ";
                            }
                            else
                            {
                                newName = "";
                            }
                        }

                        e.Graphics.DrawString(newName, drawFont, Brushes.Black, xDistance + centerString(newName, newNameCount), startX + startY, drawFormat);
                        startY = startY + lineOffset;
                    }
                    else
                    {
                        e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance, startX + startY, drawFormat);

                        tempString = item.Quantity.ToString();
                        e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (22 * printCharWidth), startX + startY, drawFormat);

                        tempString = CurrencyUtilities.FormatAmount(item.CartItem.Price);
                        e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (26 * printCharWidth), startX + startY, drawFormat);

                        tempString = CurrencyUtilities.FormatAmount(decLineItemTotal);
                        e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + (34 * printCharWidth), startX + startY, drawFormat);

                        startY = startY + lineOffset;
                    }

                    // Totals are added up for each item after it is drawn, whichever branch
                    // printed it.
                    decSubtotal = decSubtotal + decLineItemTotal;
                    totalQty = totalQty + item.Quantity;
                    decTotalTax = decTotalTax + (item.Quantity * item.CartItem.TaxAmount);
                }

                // The rule is 42 underscores, the same width the header lines are centered in.
                tempString = "__________________________________________";
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance, startX + startY, drawFormat);
                startY = startY + (lineOffset * 2);

                // Each totals line is drawn at its own fixed pixel offset from xDistance. The fee
                // and total use the same formulas as sendMail, so printed and emailed totals
                // agree.
                tempString = "Subtotal: " + CurrencyUtilities.FormatAmount(decSubtotal);
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + 9, startX + startY, drawFormat);
                startY = startY + lineOffset;

                tempString = "Tax: " + CurrencyUtilities.FormatAmount(decTotalTax);
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + 35, startX + startY, drawFormat);
                startY = startY + lineOffset;

                double decKioskFee = 0;
                if (KioskFeeApplied)
                {
                    decKioskFee = ((double)KioskFee + (double)KioskFeeTax)/100;
                }

                tempString = "Kiosk Fee: " + CurrencyUtilities.FormatAmount(decKioskFee);
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance, startX + startY, drawFormat);
                startY = startY + lineOffset;

                tempString = "Total: " + CurrencyUtilities.FormatAmount(decSubtotal + decTotalTax + decKioskFee);
                e.Graphics.DrawString(tempString, drawFont, Brushes.Black, xDistance + 26, startX + startY, drawFormat);
            }
        }

        /// <summary>
        /// Returns a pixel offset, not a character count: half the unused width, rounded down,
        /// times printCharWidth, minus 2. A 20-character string in 42 gives (42 - 20) / 2 = 11, so
        /// 11 * printCharWidth - 2. A string longer than maxChars gets -2, which is just left of
        /// xDistance.
        /// </summary>
        private int centerString(string text, int maxChars)
        {
            int spaces = 0;

            if (text.Length <= maxChars)
            {
                for (int i = 0; i < (maxChars - text.Length) / 2; i++)
                {
                    spaces++;
                }
            }
            else
            {
                spaces = 0;
            }

            return spaces * printCharWidth - 2;
        }

        /// <summary>
        /// Restarts the data that has been loaded by reloading the configurations and reloading the machine and loading
        /// completely new data.
        /// </summary>
        public void loadData()
        {
            // _machines is cleared before managePlanogramsWindow.UpdateUI runs, so that refresh
            // sees an empty machine list if it reads it.
            _machines.Clear();
            updateRunningWindow.Hide();

            managePlanogramsWindow.UpdateUI();

            emptyCart();

            searchWindow.clearSearchResults();
        }

        /// <summary>
        /// Sets up the camera to be ready to use by loading the first camera device
        /// and ensuring image and video directories exist
        /// </summary>
        private void setupCamera()
        {
            try
            {
                //Load webcam object
                camKioskCamera = new Webcam();

                //Get handle to first device attached to PC
                cameraDevice = EncoderDevices.FindDevices(EncoderDeviceType.Video).FirstOrDefault();

                //assign that handle to our webcam control
                camKioskCamera.VideoDevice = cameraDevice.Name;

                // Both folders are created if missing, so the control has somewhere to write AVI
                // clips and JPEG snapshots.
                string videoPath = @"C:\KioskClips";
                if(!Directory.Exists(videoPath))
                {
                    Directory.CreateDirectory(videoPath);
                }

                string imagePath = @"C:\KioskSnapshots";
                if(!Directory.Exists(imagePath))
                {
                    Directory.CreateDirectory(imagePath);
                }

                camKioskCamera.VideoDirectory = videoPath;
                camKioskCamera.VidFormat = VideoFormat.AVI;
                camKioskCamera.ImageDirectory = imagePath;
                camKioskCamera.PictureFormat = ImageFormat.Jpeg;

                //Load the control into the container that was provided
                ctCamera.Content = camKioskCamera;

                logger.Info("Camera Loaded Successfully!");
            }
            catch (Exception ex)
            {
                DisplayCameraError();
                logger.Error(ex, "Camera Failed To Load!  Check camera / cable!");
            }
        }

        /// <summary>
        /// Begin Camera Capture
        /// </summary>
        private void showCamera()
        {
            try
            {
                //Begin capturing
                camKioskCamera.StartCapture();
            }
            catch (Exception ex)
            {
                // A failure to start capture replaces the preview with the error image, the same
                // as a failed setup.
                DisplayCameraError();
                logger.Error(ex, "Camera failed to initialize");
            }
        }

        /// <summary>
        /// Stop Camera Capture
        /// </summary>
        private void hideCamera()
        {
            try
            {
                camKioskCamera.StopCapture();
            }
            catch (Exception ex)
            {
                // Unlike setup and start, a failure to stop shows a modal message box with the
                // exception text. It is not logged and leaves the preview in place.
                MessageBox.Show("Camera Error: " + ex.Message);
            }
        }

        public void resetCamera()
        {
            // Setting Content to null and back detaches and reattaches the webcam control in its
            // host, and UpdateLayout forces a layout pass right away.
            ctCamera.Content = null;
            ctCamera.Content = camKioskCamera;
            this.UpdateLayout();
        }

        private void DisplayCameraError()
        {
            // Replaces whatever ctCamera holds with a 320 by 210 label that shows CameraError.png,
            // stretched uniformly, as its background.
            lblPreviewRendering.Visibility = Visibility.Hidden;

            Label display = new Label();
            ImageBrush bg = new ImageBrush();

            // The Images folder is two levels above the working directory. With a working
            // directory of C:\Kiosk\bin\Debug it resolves to C:\Kiosk\Images\.
            string imageDirectory = Directory.GetParent(Environment.CurrentDirectory).Parent.FullName + "\\Images\\";

            BitmapImage src = new BitmapImage();
            display.Width = 320;
            display.Height = 210;

            src.BeginInit();
            // OnLoad reads the whole file during EndInit, so the image does not keep the file
            // open.
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.UriSource = new Uri(imageDirectory + "CameraError.png");
            src.EndInit();

            bg.ImageSource = src;
            bg.Stretch = Stretch.Uniform;

            display.Background = bg;

            ctCamera.Content = display;
        }

        public void RunGarbageCollector()
        {
            GC.Collect();
            // Blocks the calling thread until the finalizers queued by the first collection have
            // run.
            GC.WaitForPendingFinalizers();

            // Garbage Collection seems to be able to compile more garbage if
            // certain objects are destroyed after the initial collection, so
            // we collect a second time for thoroughness and safety.
            GC.Collect();
        }

        /// <summary>
        /// Displays a WPF Page.
        /// </summary>
        /// <param name="e">Arguments specifying the requested page to display.</param>
        private void showWindow(WindowOperationArgs e)
        {
            // Invoke runs thread_showWindow on the UI thread and blocks the caller until it
            // returns, so any thread can call this, including the timeout path in
            // GlobalTimerComplete.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                thread_showWindow(e);
            }));
        }
    }
}
