/*
 * View model for a batch-programming window that starts a WriteTask and receives its progress
 * through the IWriteTaskListener callbacks. ProgramNextCommand clears the verdict, locks the
 * buttons and creates a fresh WriteTask with the current HowManyToWrite. The task then reports
 * inventory counts, failures, each programmed device and a final success or failure. The
 * completion callbacks set a PASS or FAIL verdict with colours, restore the buttons and drop the
 * task reference, which makes AbortCommand do nothing until the next start. Programmed devices
 * live in the shared Devices singleton, which the constructor clears so each window starts empty.
 */
using Prism.Events;
using mset.NSViewModelBase;
using mset.NSEventAggregator;

using System;
using System.Runtime.CompilerServices;
using System.Windows;

using System.Windows.Controls;
using System.Globalization;
using mset.NSComInterface.Nfc.Tasks;
using mset.NSComInterface.TaskInterface;
using mset.NSDevice;
using mset.NSComInterface;
using System.Windows.Input;
using mset.NSRelayCommand;
using mset.NSReport;
using mset.Properties;
using System.Windows.Threading;

namespace mset.NSWritingFrame
{
    class WritingFrameModel : ViewModelBase, IWriteTaskListener
    {
        /// <summary>
        /// Initialised to the shared singleton for binding; the methods below use Devices.Instance
        /// directly rather than this property.
        /// </summary>
        public Devices Devices { get; set; } = Devices.Instance;

        private readonly string projectPath;
        private string _diagnosticMessageBColor = "Transparent";

        private bool _abortButtonEnabled = false;
        private bool _waitingIndicatorVisibility = false;
        private bool _programNextButtonEnabled = true;
        private bool _showReportButtonEnabled = true;
        /// <summary>
        /// The number of tags last reported in the antenna field, exposed as a string through
        /// InField.
        /// </summary>
        private int _inField = 0;
        private int _fails = 0;
        private string diagnosticMessage = "";
        private string _diagnosticMessageFColor = "Transparent";
        private string _failReason = "";

        /// <summary>
        /// The task that is currently running, or null when idle; StartTask sets it and both
        /// completion callbacks clear it.
        /// </summary>
        private WriteTask writeTask;

        private readonly IEventAggregator Ea;
        private readonly Device SourceDevice;
        private readonly BaseComDevice Comm;

        /**
         * howManyToWrite - określa, ile etykiet należy zaprogramować przy użyciu przycisku ProgramNext
         * Wartość 0 (zero) oznacza, że nie ma określonej liczby etykiet i zapisywane są wszystkie
         * etykiety będące w polu antenowym
         */
        public WritingFrameModel(IEventAggregator ea, int howManyToWrite, BaseComDevice comm, Device sourceDevice, string projectPath)
        {
            this.projectPath = projectPath;
            WaitingIndicatorVisibility = false;

            Ea = ea;
            HowManyToWrite = howManyToWrite;
            Comm = comm;
            SourceDevice = sourceDevice;

            CreateAbortCommand();
            CreateProgramNextCommand();
            CreateShowReportCommand();
            RefreshButtons();

            // Clears devices left in the shared singleton by an earlier batch, so the Programed
            // count starts at zero for this window.
            Devices.Instance.Clear();
            Devices.Instance.UpdateUI();
        }

        public int HowManyToWrite { get; set; }

        public bool WaitingIndicatorVisibility {
            get { return _waitingIndicatorVisibility; }
            set {
                _waitingIndicatorVisibility = value;
                NotifyPropertyChanged("WaitingIndicatorVisibility");
            }
        }

        public bool AbortButtonEnabled {
            get {
                return _abortButtonEnabled;
            }
            set {
                _abortButtonEnabled = value;
                NotifyPropertyChanged("AbortButtonEnabled");
                RefreshButtons();
            }
        }

        public bool ProgramNextButtonEnabled {
            get {
                return _programNextButtonEnabled;
            }
            set {
                _programNextButtonEnabled = value;
                NotifyPropertyChanged("ProgramNextButtonEnabled");
                RefreshButtons();
            }
        }

        public bool ShowReportButtonEnabled {
            get {
                return _showReportButtonEnabled;
            }
            set {
                _showReportButtonEnabled = value;
                NotifyPropertyChanged("ShowReportButtonEnabled");
                RefreshButtons();
            }
        }

        /// <summary>
        /// The Can* methods read the *ButtonEnabled flags, so every flag setter calls this method
        /// to make WPF re-query CanExecute through CommandManager. The notifications for the
        /// command properties refresh any bindings to the command objects.
        /// </summary>
        private void RefreshButtons()
        {
            NotifyPropertyChanged("AbortCommand");
            NotifyPropertyChanged("ProgramNextCommand");
            NotifyPropertyChanged("ShowReportCommand");
            CommandManager.InvalidateRequerySuggested();
        }

        private void StartTask()
        {
            AbortButtonEnabled = true;
            ProgramNextButtonEnabled = false;
            ShowReportButtonEnabled = false;
            WaitingIndicatorVisibility = true;

            // A new WriteTask is built for each run and reads HowManyToWrite at this moment, so a
            // quantity changed mid-run applies only from the next run; the model passes itself as
            // the listener.
            writeTask = new WriteTask(Ea, this, Comm, SourceDevice, HowManyToWrite, projectPath);
            writeTask.Run();
        }

        public string InField
        {
            get
            {
                return _inField.ToString();
            }
        }

        public string Programed
        {
            get
            {
                // With a limit, the text is "programmed/limit", so 3 programmed out of 10 gives
                // "3/10"; with 0, meaning no limit, it is just "3".
                if (HowManyToWrite > 0)
                {
                    return Devices.Instance.GetProgramedCount().ToString() + "/" + HowManyToWrite;
                }
                else
                {
                    return Devices.Instance.GetProgramedCount().ToString();
                }
            }
        }

        public int Fails
        {
            get
            {
                return _fails;
            }

            // Setting Fails through this property raises no change notification; WriteTaskFails is
            // the path that updates the display.
            set
            {
                _fails = value;
            }
        }

        public void WriteTaskStart()
        {
            RefreshButtons();

            NotifyPropertyChanged("MyDevices");
            NotifyPropertyChanged("InField");
            NotifyPropertyChanged("Programed");
            NotifyPropertyChanged("Fails");
        }

        public void WriteTaskMemorySuccess(int programmedCount)
        {
            // Invoke runs the block on the UI thread at Render priority and blocks the calling
            // thread until the block finishes.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // PASS needs every device in the shared list to be in the programmed state; an
                // empty list leaves everyCorrect true and so also shows PASS.
                bool everyCorrect = true;
                foreach (Device d in Devices.Instance.GetDevices())
                {
                    if (d.State != Device.States.programmed)
                    {
                        everyCorrect = false;
                    }
                }
                if (everyCorrect)
                {
                    SetDiagnosticMessage("PASS", false);
                }
                else
                {
                    SetDiagnosticMessage("FAIL", true);
                }
                WaitingIndicatorVisibility = false;
                AbortButtonEnabled = false;
                ProgramNextButtonEnabled = true;
                ShowReportButtonEnabled = true;
                // Dropping the task reference makes AbortCommandExecute do nothing until the next
                // start.
                writeTask = null;

                // Resets the in-field count after a successful run; the failure path keeps the
                // last count on screen.
                _inField = 0;
                NotifyPropertyChanged("InField");
            }, DispatcherPriority.Render);
        }

        public void WriteTaskTag(Device driver)
        {
            // Adds the reported device on the UI thread, then refreshes the device view and the
            // programmed counter.
            Application.Current.Dispatcher.Invoke(delegate
            {
                Devices.Instance.AddDevice(driver);

                Devices.Instance.UpdateUI();
                NotifyPropertyChanged("Programed");

            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// Unlike the tag and memory callbacks, this one does not go through the dispatcher; only
        /// the count and its notification change.
        /// </summary>
        public void WriteTaskInventory(int count)
        {
            _inField = count;
            NotifyPropertyChanged("InField");
        }

        public void WriteTaskFails(int count)
        {
            _fails = count;
            NotifyPropertyChanged("Fails");
        }

        public string FailReason
        {
            get
            {
                return _failReason;
            }

            set
            {
                _failReason = value;
                // IsFail follows FailReason: null or empty gives false and any other text gives
                // true. IsFail has no notifying setter of its own, so its change is announced
                // here.
                if (string.IsNullOrEmpty(_failReason))
                {
                    IsFail = false;
                }
                else
                {
                    IsFail = true;
                }

                NotifyPropertyChanged("FailReason");
                NotifyPropertyChanged("IsFail");
            }
        }
        public bool IsFail { get; set; }

        public void WriteTaskMemoryFailed()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                SetDiagnosticMessage("FAIL", true);

                WaitingIndicatorVisibility = false;
                AbortButtonEnabled = false;
                ProgramNextButtonEnabled = true;
                ShowReportButtonEnabled = true;
                writeTask = null;

                NotifyPropertyChanged("InField");
            }, DispatcherPriority.Render);
        }

        public void WriteTaskFailMessage(string reason)
        {
            // reason is a resource key, looked up in the culture named by the localization
            // setting. A missing key makes ResourceManager return null, which clears IsFail.
            FailReason = Properties.Resources.ResourceManager.GetString(reason,
                  new CultureInfo((string)Settings.Default["localization"])
            );
        }

        public string DiagnosticMessage
        {
            get { return diagnosticMessage; }
            set
            {
                diagnosticMessage = value;
                NotifyPropertyChanged("DiagnosticMessage");
            }
        }
        public string DiagnosticMessageFColor
        {
            get { return _diagnosticMessageFColor; }
            set
            {
                _diagnosticMessageFColor = value;
                NotifyPropertyChanged("DiagnosticMessageFColor");
            }
        }
        public string DiagnosticMessageBColor
        {
            get { return _diagnosticMessageBColor; }
            set
            {
                _diagnosticMessageBColor = value;
                NotifyPropertyChanged("DiagnosticMessageBColor");
            }
        }
        private void SetDiagnosticMessage(string message, bool error)
        {
            DiagnosticMessage = message;

            // An empty message hides the banner with transparent colours; otherwise a success
            // shows black on opaque green and an error shows white on opaque red.
            if (DiagnosticMessage.Length <= 0)
            {
                DiagnosticMessageFColor = "Transparent";
                DiagnosticMessageBColor = "Transparent";
            }
            else if (!error)
            {
                DiagnosticMessageFColor = "Black";
                DiagnosticMessageBColor = "#FF00FF00";
            }
            else
            {
                DiagnosticMessageFColor = "White";
                DiagnosticMessageBColor = "#FFFF0000";
            }
        }

        public ICommand AbortCommand { get; internal set; }
        private bool CanAbortCommand(object obj)
        {
            return AbortButtonEnabled;
        }

        private void CreateAbortCommand()
        {
            AbortCommand = new RelayCommand(AbortCommandExecute, CanAbortCommand);
        }

        public void AbortCommandExecute(object device)
        {
            // The abort is forwarded only while a task exists; the window's closing handler relies
            // on this when it calls with null at any time.
            if (writeTask != null)
            {
                writeTask.Abort();
            }
        }

        public ICommand ProgramNextCommand { get; internal set; }
        private bool CanProgramNextCommand(object obj)
        {
            return ProgramNextButtonEnabled;
        }

        private void CreateProgramNextCommand()
        {
            ProgramNextCommand = new RelayCommand(ProgramNextCommandExecute, CanProgramNextCommand);
        }

        public void ProgramNextCommandExecute(object device)
        {
            // Clearing the message first hides the previous PASS or FAIL banner while the new run
            // is in progress.
            SetDiagnosticMessage("", false);

            AbortButtonEnabled = true;
            ProgramNextButtonEnabled = false;
            ShowReportButtonEnabled = false;
            WaitingIndicatorVisibility = true;

            StartTask();
        }

        public ICommand ShowReportCommand { get; internal set; }
        private bool CanShowReportCommand(object obj)
        {
            return ShowReportButtonEnabled;
        }

        private void CreateShowReportCommand()
        {
            ShowReportCommand = new RelayCommand(ShowReportCommandExecute, CanShowReportCommand);
        }

        public void ShowReportCommandExecute(object device)
        {
            ProgramingReports.ShowReport(null);
        }
    }
}
