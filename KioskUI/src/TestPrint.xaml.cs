/*
 * Prints a one-page test pattern on the default printer when the test button is clicked.
 * printReceipt hooks ProvideContent to a PrintDocument's PrintPage event and starts printing.
 * ProvideContent sets a tall, narrow custom paper size and draws a row of digits along a single
 * line, stepping the x position by a fixed amount for each one.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace KioskUI
{
    /// <summary>
    /// Interaction logic for TestPrint.xaml
    /// </summary>
    public partial class TestPrint : Window
    {
        public TestPrint()
        {
            InitializeComponent();
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            printReceipt();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }


        private void printReceipt()            
        {
            PrintDocument printDoc = new PrintDocument();

            printDoc.PrintPage += ProvideContent;

            // HasMorePages is never set, so the PrintPage handler runs once and exactly one page
            // prints.
            printDoc.Print();
        }

        public void ProvideContent(System.Object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Graphics object used to do all printing.
            Graphics g = e.Graphics;
            // smallest possible margin for thermal printer
            int leftMargin = 0;
            int topMargin = 0;

            // y is the fixed vertical position, so every digit is drawn on the same line.
            int y = 10;
            // The x offset grows by this much for each digit drawn.
            int step = 7;

            // New instance to manipulate page size etc.
            System.Drawing.Printing.PaperSize p = new System.Drawing.Printing.PaperSize("ThermalPrinter", 520, 10000);
            // PaperSize dimensions are in hundredths of an inch.
            e.PageSettings.PaperSize = p;


            using (Font drawFont = new Font(System.Drawing.FontFamily.GenericSansSerif, 8, System.Drawing.FontStyle.Bold, GraphicsUnit.Point))
            {
                SolidBrush drawBrush = new SolidBrush(System.Drawing.Color.Black);

                StringFormat drawFormat = new StringFormat();
                drawFormat.Alignment = StringAlignment.Near;
                drawFormat.LineAlignment = StringAlignment.Near;

                string s = "";

                int i = 0;

                y = 10;

                // Draws 100 digits with i running 0, 7, 14 and so on up to 693.
                for (int j = 0; j < 100; j++)
                {
                    // Values of i above 9 keep only their first character, so 14 draws "1" and 693
                    // draws "6".
                    if (i > 9)
                    {
                        // just draw the first digit
                        s = i.ToString().Substring(0, 1);
                    }
                    else
                    {
                        s = i.ToString();
                    }

                    // x follows i while y stays fixed, which lays every digit out along one
                    // horizontal line.
                    e.Graphics.DrawString(s, drawFont, System.Drawing.Brushes.Black, leftMargin + i, topMargin + y, drawFormat);

                    i += step;
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
