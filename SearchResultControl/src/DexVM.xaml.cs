/*
 * Shows one machine as a selectable tile with its name and last dex time, in one of four looks:
 * inactive, active ("Ready"), loading with a progress bar, or disabled behind a black overlay.
 * Clicking the button only raises Selected, and callers switch the look. setLoading starts a
 * BackgroundWorker that reports progress in 100 steps. It sleeps between steps until SetLoaded
 * sets DoneLoading, and after that the remaining steps run without delay. Each step's random value
 * is handed back and collected in numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SearchResultControl
{
    /// <summary>
    /// Interaction logic for DexVM.xaml
    /// </summary>
    public partial class DexVM : UserControl
    {
        public event EventHandler<EventArgs> Selected;

        SolidColorBrush gridActive = Brushes.LightGreen;
        SolidColorBrush gridNormal = new SolidColorBrush(Color.FromArgb(255, 052, 120, 158));
        
        SolidColorBrush textActive = Brushes.Black;
        SolidColorBrush textNormal = Brushes.White;

        SolidColorBrush buttonActive = Brushes.White;
        SolidColorBrush buttonNormal = new SolidColorBrush(Color.FromArgb(255, 0, 188, 212));
        /// <summary>
        /// Written by setLoading and SetLoaded and read by the worker thread between steps. It only
        /// decides whether a step sleeps.
        /// </summary>
        bool DoneLoading;
        BackgroundWorker progressWorker;

        public string MachineName
        {
            get; private set;
        }

        public int MachineID
        {
            get;
            set;
        }

        public DateTime LastDexDate
        {
            get; private set;
        }

        public bool Active
        {
            get;
            private set;
        }

        /// <summary>
        /// Receives the values reported by the worker, and is cleared whenever a progress run is
        /// requested.
        /// </summary>
        ObservableCollection<int> numbers = new ObservableCollection<int>();

        public DexVM(string machName, DateTime lastDexDate, int machineid)
        {
            InitializeComponent();

            this.MachineID = machineid;
            this.MachineName = machName;
            this.Active = false;

            this.tbMachineName.Text = MachineName;
            updateLastDexDate(lastDexDate);


            // Initialize background worker for Progress Bar
            this.progressWorker = new BackgroundWorker();
            this.progressWorker.DoWork += new DoWorkEventHandler(UpdateProgress);
            this.progressWorker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
            this.progressWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProgressCompleted);
            this.progressWorker.WorkerReportsProgress = true;
        }

        public void setActive()
        {
            Active = true;
            gridDexVM.Background = gridActive;
            tbMachineName.Foreground = textActive;
            tbLastDex.Foreground = textActive;
            btnSelect.Foreground = textActive;
            btnSelect.Background = buttonActive;
            btnSelect.Content = "Ready";
            spLoading.Visibility = Visibility.Hidden;
        }

        public void setInActive()
        {
            Active = false;

            gridDexVM.Background = gridNormal;
            tbMachineName.Foreground = textNormal;
            tbLastDex.Foreground = textNormal;
            btnSelect.Foreground = textNormal;
            btnSelect.Background = buttonNormal;
            btnSelect.Content = "Select";
            spLoading.Visibility = Visibility.Hidden;
        }

        public void setLoading()
        {
            // Resets colors and button text first, then puts the loading overlay on top.
            setInActive();
            this.pbLoading.Value = 0;
            this.pbLoading.Visibility = Visibility.Visible;
            spLoading.Background = Brushes.White;
            this.spLoading.Visibility = Visibility.Visible;
            this.tbLoading.Text = "Loading Please Wait . . .";
            this.DoneLoading = false;
            // If the worker is still busy, calling setLoading again keeps the running progress
            // rather than starting a second run.
            this.CreateProgress();
        }


        public void setDisabled()
        {
            // Same reset, but the overlay is black with no bar or text, which leaves the tile
            // covered.
            setInActive();
            this.pbLoading.Value = 0;
            this.pbLoading.Visibility = Visibility.Hidden;
            spLoading.Background = Brushes.Black;
            this.spLoading.Visibility = Visibility.Visible;
            this.tbLoading.Text = "";
            
        }

        public void SetLoaded()
        {
            this.DoneLoading = true;
        }

        public void updateLastDexDate(DateTime newDexDate)
        {
            LastDexDate = newDexDate;
            // The date and time follow the current culture's short date and long time formats.
            tbLastDex.Text = "Last Dex: " + LastDexDate.ToShortDateString() + " " + LastDexDate.ToLongTimeString();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (Selected != null)
            {
                Selected(this, EventArgs.Empty);
            }
        }




        /// <summary>
        /// The bar ends at 100 whether or not DoWork finished normally.
        /// </summary>
        private void ProgressCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            pbLoading.Value = 100;
        }

        /// <summary>
        /// When the worker was started from the UI thread, this runs there and may touch pbLoading.
        /// e.ProgressPercentage is the step number, from 1 to 100.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            foreach (var number in (List<int>)e.UserState)
            {
                numbers.Add(number);
            }

            this.pbLoading.Value = e.ProgressPercentage;
            this.UpdateLayout();
        }

        /// <summary>
        /// Runs on the worker thread. While DoneLoading is false, each of the 100 steps sleeps 100
        /// to 499 ms, so a run without SetLoaded lasts roughly 10 to 50 seconds.
        /// </summary>
        private void UpdateProgress(object sender, DoWorkEventArgs e)
        {
            var random = new Random();
            var list = new List<int>();

            for (int count = 1; count <= 100; count++)
            {
                list.Add(random.Next());
                if (!this.DoneLoading)
                {
                    Thread.Sleep(random.Next(100, 500));
                }


                // A copy is reported because list is cleared right after, and the handler could
                // otherwise read an emptied list.
                progressWorker.ReportProgress(count, list.ToList());

                list.Clear();
            }
        }

        /// <summary>
        /// Clears numbers and the bar even when a run is already in progress. In that case the
        /// running worker keeps adding to the emptied collection.
        /// </summary>
        private void CreateProgress()
        {
            //Create Progress Bar
            this.numbers.Clear();
            this.pbLoading.Value = 0;
            if (!progressWorker.IsBusy)
            {
                progressWorker.RunWorkerAsync();
            }
        }

    }
}
