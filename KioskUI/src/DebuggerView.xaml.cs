/*
 * Shows stored log records one page of 24 at a time, sorted by a chosen kind and direction, and
 * opens a detail popup for any record. UpdateUI clears the list, shows a wait message and starts a
 * one-second DispatcherTimer. On a later tick WaitTimer_Tick calls LoadLogPage, which queries
 * DatabaseDataAccessV2, sets the paging buttons and flags DBDone. PopulateLogs then builds the
 * rows and the timer stops. Sort buttons change Type or Direction and call UpdateUI again, while
 * Previous and Next move StartIndex by one page before reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SearchResultControl;
using DBDataLayerV2;

namespace KioskUI
{
    public partial class DebuggerView : Window
    {
        /// <summary>
        /// Background for the highlighted sort and direction buttons. buttonNormal is the resting
        /// color that NormalizeButtons restores.
        /// </summary>
        private Brush buttonActive = Brushes.Black;
        private Brush buttonNormal = new SolidColorBrush(Color.FromArgb(255, 0, 188, 212));

        public event EventHandler<WindowOperationArgs> changeScreen;

        private MainWindow winMain;

        /// <summary>
        /// A single popup created in the constructor and reused for every record's details.
        /// </summary>
        private LogDetailView logDetailPopup;
        /// <summary>
        /// Holds the page from the last query. PopulateLogs reads it only after LoadLogPage has set
        /// DBDone.
        /// </summary>
        private List<DBDataLayerV2.Log> logList = new List<DBDataLayerV2.Log>();

        /// <summary>
        /// The current sort choice, read by LoadLogPage and UpdateButtons. The constructor sets it
        /// to ERROR, DESCENDING.
        /// </summary>
        private SortType Type;
        private SortDirection Direction;
        /// <summary>
        /// Overwritten for every row PopulateLogs builds, so afterwards it refers only to the last
        /// row.
        /// </summary>
        private SearchResultControl.LogRecord rec;

        private DispatcherTimer WaitTimer = new DispatcherTimer();
        /// <summary>
        /// Page size: StartIndex moves by this amount, and EndIndex is set to it.
        /// </summary>
        private const int MAX_RECORDS = 24;
        /// <summary>
        /// Ticks since the timer last stopped, capped at 1000. WaitTimer_Tick loads the page when
        /// it reads 1.
        /// </summary>
        private int TickCount;
        /// <summary>
        /// Set by LoadLogPage once logList holds the page, and cleared by StopTimer.
        /// </summary>
        private bool DBDone;
        /// <summary>
        /// StartIndex is the offset of the page. EndIndex is passed to GetAllLogs alongside it and
        /// is only ever set to MAX_RECORDS.
        /// </summary>
        private int StartIndex;
        private int EndIndex = MAX_RECORDS;
        /// <summary>
        /// Record count reported by the last query. It drives the paging buttons and the limit in
        /// btnNext_Click.
        /// </summary>
        private int TotalRecords;

        /// <summary>
        /// Each sort kind sets one flag in the GetAllLogs calls.
        /// </summary>
        public enum SortType
        {
            ERROR,
            WARN,
            TYPE,
            EVENT,
            TIME
        }
        public enum SortDirection
        {
            ASCENDING,
            DESCENDING
        }
        public DebuggerView(MainWindow win)
        {
            InitializeComponent();
            winMain = win;
            logDetailPopup = new LogDetailView();
            logDetailPopup.CloseSelected += new EventHandler<EventArgs>(LogDetailPopup_CloseSelected);
            logDetailPopup.StateChanged += new EventHandler(LogDetailPopup_StateChanged);

            Type = SortType.ERROR;
            Direction = SortDirection.DESCENDING;

            // The timer is enabled here, so it ticks from construction. With TickCount at 0 the
            // first tick only counts, and the second loads and shows the default page.
            WaitTimer.Interval = new TimeSpan(0, 0, 1);
            WaitTimer.Tick += new EventHandler(WaitTimer_Tick);
            WaitTimer.IsEnabled = true;
        }
        /// <summary>
        /// Only stores the sort; the list changes on the next UpdateUI.
        /// </summary>
        public void PresetFilter(SortType sortBy, SortDirection direction)
        {
            Type = sortBy;
            Direction = direction;
        }
        /// <summary>
        /// Trace: StopTimer resets TickCount to 0, but the increment at the end of the same tick
        /// leaves it at 1. So after a later UpdateUI the page loads on the first tick, about one
        /// second in.
        /// </summary>
        private void WaitTimer_Tick(object sender, EventArgs e)
        {
            if (TickCount == 1)
            {
                LoadLogPage();
            }
            if (TickCount >= (1))   // Do DB stuff after onscreen for a sec.
            {
                // LoadLogPage runs synchronously and sets DBDone, so the rows are built on the
                // same tick that loads them.
                if (DBDone)
                {
                    PopulateLogs();
                    StopTimer();
                    svLogs.ScrollToHome();
                }
            }
            if (TickCount < 1000)
            {
                TickCount++;
            }
        }
        private void StartTimer()
        {
            WaitTimer.Start();
        }
        private void StopTimer()
        {
            WaitTimer.Stop();
            TickCount = 0;
            DBDone = false;
        }
        /// <summary>
        /// Returns paging to the first page without reloading.
        /// </summary>
        public void ResetIndex()
        {
            StartIndex = 0;
            EndIndex = MAX_RECORDS;
        }
        /// <summary>
        /// Clears the rows and shows the wait text before the timer-driven load, so the old page
        /// disappears at once.
        /// </summary>
        public void UpdateUI()
        {
            UpdateButtons();
            spLogs.Children.Clear();
            tbWait.Text = "Loading logs please wait . . .";
            tbWait.Visibility = Visibility.Visible;
            StartTimer();
        }
        /// <summary>
        /// Exactly one of the five flags after the two indexes is true, matching Type in the order
        /// ERROR, WARN, TYPE, EVENT, TIME. The last flag is true only for ASCENDING.
        /// </summary>
        private void LoadLogPage()
        {
            using (var db = new DatabaseDataAccessV2())
            {
                LogList log = null;

                switch (Type)
                {
                    case SortType.ERROR:
                        if (Direction == SortDirection.ASCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, true, false, false, false, false, true);
                        }
                        else if (Direction == SortDirection.DESCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, true, false, false, false, false, false);
                        }
                        break;
                    case SortType.WARN:
                        if (Direction == SortDirection.ASCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, true, false, false, false, true);
                        }
                        else if (Direction == SortDirection.DESCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, true, false, false, false, false);
                        }
                        break;
                    case SortType.TIME:
                        if (Direction == SortDirection.ASCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, false, false, false, true, true);
                        }
                        else if (Direction == SortDirection.DESCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, false, false, false, true, false);
                        }
                        break;
                    case SortType.TYPE:
                        if (Direction == SortDirection.ASCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, false, true, false, false, true);
                        }
                        else if (Direction == SortDirection.DESCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, false, true, false, false, false);
                        }
                        break;
                    case SortType.EVENT:
                        if (Direction == SortDirection.ASCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, false, false, true, false, true);
                        }
                        else if (Direction == SortDirection.DESCENDING)
                        {
                            log = db.GetAllLogs(StartIndex, EndIndex, false, false, false, true, false, false);
                        }
                        break;
                }
                TotalRecords = log.TotalRecords;
                // Example with MAX_RECORDS at 24 and 50 records. StartIndex 0 shows Next only.
                // StartIndex 24 shows both, since 48 < 50. StartIndex 48 shows Previous only,
                // since 72 >= 50.
                if (TotalRecords > MAX_RECORDS)
                {
                    if (StartIndex == 0)
                    {
                        btnPrevious.Visibility = Visibility.Hidden;
                        if (EndIndex < TotalRecords)
                        {
                            btnNext.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            btnNext.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        btnPrevious.Visibility = Visibility.Visible;
                        if ((EndIndex + StartIndex) >= TotalRecords)
                        {
                            btnNext.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            btnNext.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // With 24 or fewer records, EndIndex is never below TotalRecords, so both
                    // buttons stay hidden.
                    btnPrevious.Visibility = Visibility.Hidden;
                    if (EndIndex < TotalRecords)
                    {
                        btnNext.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnNext.Visibility = Visibility.Hidden;
                    }
                }
                // ToList reads the records while the data access object is still open in the using
                // block.
                logList = log.Logs.ToList();
            }            
            DBDone = true;
        }
        private void PopulateLogs()
        {
            spLogs.Children.Clear();
            if (logList.Count() > 0)
            {
                tbWait.Visibility = Visibility.Hidden;
                foreach (var log in logList)
                {
                    string note = string.Empty;
                    // A note of one character or less is shown as empty.
                    if (log.Note.Length > 1)
                    {
                        note = log.Note;
                    }
                    rec = new SearchResultControl.LogRecord(log.Id, log.LogLevel, log.LogType, log.EventLevel, log.Timestamp, log.Message, note);
                    rec.ViewMore += new EventHandler<int>(ViewMoreSelected);
                    // Rows with an empty LogLevel are built but not shown. If every row is
                    // skipped, the empty message appears instead.
                    if (log.LogLevel.Length > 0)
                    {
                        spLogs.Children.Add(rec);
                    }
                }
                if (spLogs.Children.Count > 0)
                {
                    // The column header goes on top only when at least one row is shown.
                    spLogs.Children.Insert(0, new LogRecordHeader());
                }
                else
                {
                    tbWait.Text = "No logs to display";
                    tbWait.Visibility = Visibility.Visible;
                }
            }
            else
            {
                tbWait.Text = "No logs to display";
                tbWait.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Reloads the full record by id. When its exception data is longer than one character, it
        /// is appended after literal split markers, and the whole note is passed to LogDetailView.
        /// </summary>
        private void ViewMoreSelected(object sender, int id)
        {
            using (var db = new DatabaseDataAccessV2())
            {
                DBDataLayerV2.Log log = db.GetLog(id);
                string note = string.Empty;
                note = log.Note;
                if (log.ExceptionData.Length > 1)
                {
                    note += "split     ";
                    note += "split";
                    note += "-------------- EXCEPTION DATA --------------";
                    note += "split";
                    note += log.ExceptionData;
                }
                logDetailPopup.UpdateUI(log.EventLevel, log.Timestamp, log.LogType, log.LogLevel, log.Message, note);
                logDetailPopup.ShowDialog();
            }
        }
        /// <summary>
        /// Hides the popup rather than closing it, so the one instance can be shown again for the
        /// next record, and clears its fields for that reuse.
        /// </summary>
        private void LogDetailPopup_CloseSelected(object sender, EventArgs e)
        {
            logDetailPopup.Hide();
            logDetailPopup.ResetTextFields();
        }
        /// <summary>
        /// Forces the popup back to maximized on any state change, such as a minimize.
        /// </summary>
        private void LogDetailPopup_StateChanged(object sender, EventArgs e)
        {
            (sender as LogDetailView).WindowState = WindowState.Maximized;
        }
        /// <summary>
        /// Highlights the button for the current sort. WARN and EVENT have no button here, so for
        /// them only the direction highlight shows.
        /// </summary>
        private void UpdateButtons()
        {
            NormalizeButtons();
            switch (Type)
            {
                case SortType.ERROR:
                    btnSortByLevel.Background = buttonActive;
                break;
                case SortType.TIME:
                    btnSortByTimestamp.Background = buttonActive;
                break;
                case SortType.TYPE:
                    btnSortByType.Background = buttonActive;
                break;
            }
            switch (Direction)
            {
                case SortDirection.ASCENDING:
                    btnAscending.Background = buttonActive;
                break;
                case SortDirection.DESCENDING:
                    btnDescending.Background = buttonActive;
                break;
            }
        }
        /// <summary>
        /// Resets every sort and direction button before UpdateButtons highlights the active pair.
        /// </summary>
        private void NormalizeButtons()
        {
            btnSortByLevel.Background = buttonNormal;
            btnSortByType.Background = buttonNormal;
            btnSortByTimestamp.Background = buttonNormal;

            btnAscending.Background = buttonNormal;
            btnDescending.Background = buttonNormal;
        }
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void gotoScreen(WindowOperationArgs args)
        {
            if (changeScreen != null)
                changeScreen(this, args);
        }

        /// <summary>
        /// Unlike the other sort handlers, this one does not call ResetPageButtons, so StartIndex
        /// keeps its current page.
        /// </summary>
        private void btnSortByLevel_Click(object sender, RoutedEventArgs e)
        {
            Type = SortType.ERROR;
            UpdateButtons();
            UpdateUI();
        }
        private void btnSortByType_Click(object sender, RoutedEventArgs e)
        {
            Type = SortType.TYPE;
            ResetPageButtons();
            UpdateButtons();
            UpdateUI();
        }
        private void btnSortByTimestamp_Click(object sender, RoutedEventArgs e)
        {
            Type = SortType.TIME;
            ResetPageButtons();
            UpdateButtons();
            UpdateUI();
        }
        private void btnAscending_Click(object sender, RoutedEventArgs e)
        {
            Direction = SortDirection.ASCENDING;
            ResetPageButtons();
            UpdateButtons();
            UpdateUI();
        }
        private void btnDescending_Click(object sender, RoutedEventArgs e)
        {
            Direction = SortDirection.DESCENDING;
            ResetPageButtons();
            UpdateButtons();
            UpdateUI();
        }
        /// <summary>
        /// Deletes every stored log, then reloads from the first page.
        /// </summary>
        private void btnClearLogs_Click(object sender, RoutedEventArgs e)
        {
            using (var db = new DatabaseDataAccessV2())
            {
                db.DeleteAllLogs();
            }
            ResetPageButtons();
            UpdateUI();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            gotoScreen(new WindowOperationArgs(WindowOperationArgs.Operations.OPERATOR_DASHBOARD));
        }
        /// <summary>
        /// Steps back only when at least one full page comes before this one, so StartIndex never
        /// goes negative.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (StartIndex >= MAX_RECORDS)
            {
                StartIndex -= MAX_RECORDS;
                UpdateButtons();
                UpdateUI();
            }
        }
        /// <summary>
        /// Advances while StartIndex is below TotalRecords. LoadLogPage hides Next on the last
        /// page.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (StartIndex < TotalRecords)
            {
                StartIndex += MAX_RECORDS;
                UpdateButtons();
                UpdateUI();
            }
        }
        /// <summary>
        /// Returns to the first page and hides both paging buttons until LoadLogPage sets them
        /// again.
        /// </summary>
        private void ResetPageButtons()
        {
            btnPrevious.Visibility = Visibility.Hidden;
            btnNext.Visibility = Visibility.Hidden;

            StartIndex = 0;
            EndIndex = MAX_RECORDS;
        }
    }
}
