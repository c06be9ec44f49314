/*
 * View model behind a workspace window that holds one project (a device image either read from
 * hardware or created virtually), lists its features for editing, and drives reading and batch
 * writing through the active communication interface. It talks to the rest of the program mostly
 * through the Prism event aggregator. The constructor subscribes to memory, write-flag, log,
 * updater, waiting-popup, interface-selection and interface-choose events, and the class publishes
 * popup, log and updater messages. A read runs as a ReadTask that reports back through the
 * listener methods at the end, each of which switches to the UI dispatcher before touching the
 * project. Actions that replace the project first go through SaveAndCloseProject, which offers to
 * save, swaps in a fresh Project, and rebuilds the feature list and title. When the owner is a
 * ProductionWindow, only features flagged for writing are listed, each is locked, and writes use
 * level 0 instead of 1.
 */
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace mset
{
    /// <summary>
    /// Implements the read-task listener so ReadCommandExecute can pass itself to ReadTask. Also
    /// implements the key-container listener, whose KeyAdded method rebuilds the feature list.
    /// </summary>
    class DevelopmentWorkspace : NSViewModelBase.ViewModelBase, NSComInterface.TaskInterface.IReadTaskListener, NSKeysContainer.Model.IKeyContainerLinstener
    {

        /* Variables Section */
        private IEventAggregator Ea;
        /// <summary>
        /// Window passed to the constructor. Its type decides production mode, and it becomes the
        /// owner of the update window. WriteBatchCommandExecute reads owner.Top and owner.Left, so
        /// that path expects a non-null owner.
        /// </summary>
        private Window owner;
        /// <summary>
        /// Replaced by a fresh GUID string in the constructor. It is sent with each updater request
        /// and compared in OnUpdaterStateEvent, so that a changes reply carrying another
        /// requester's token is ignored.
        /// </summary>
        private string ftpToken = "";
        /// <summary>
        /// Version text from GetCurrentVersion called with the "3 digits" argument. It is handed to
        /// the update view model when the update window opens.
        /// </summary>
        private string version = NSProgramVersion.ProgramVersion.GetCurrentVersion("3 digits"); 
        /// <summary>
        /// Created once in the constructor with the aggregator. This class never calls it directly;
        /// it shows and hides the popup only by publishing WaitingWindowEvent messages.
        /// </summary>
        private NSWaitingFrame.WaitingWindow wnd = null;

        /* Properties section */
        public ObservableCollection<NSFeatures.FeatureBase> Features { get; set; } = new ObservableCollection<NSFeatures.FeatureBase>();
        /// <summary>
        /// Backing field for MyTitle, written only by UpdateTitle.
        /// </summary>
        private string _title;

        /// <summary>
        /// Starts empty, so IsDiagPresent is false until SetErrorLabel stores text.
        /// </summary>
        private string diagnosticMessage = "";
        private string _errorLabel;
        /// <summary>
        /// Colour names kept as strings; SetErrorLabel always sets this field together with the
        /// background colour below.
        /// </summary>
        private string _errorLabelColor;
        private string _errorLabelBColor;
        /// <summary>
        /// True only after UpdateInterfaceInfo finds an interface with a selected device; reset to
        /// false at the start of every update.
        /// </summary>
        private bool isValidInterface = false;
        public string MyTitle
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("MyTitle");
            }
        }
        /// <summary>
        /// Set once in the constructor from the owner window's type. It controls which features
        /// UpdateFeaturesItems lists and the write level chosen in WriteBatchCommandExecute.
        /// </summary>
        public bool IsProductionEnvironment { get; set; }
        /// <summary>
        /// Shown instead of the feature list when UpdateFeaturesItems ends with an empty list.
        /// </summary>
        public string NoFeatureForProgram { get; set; } = "No features to programm! Edit configuration file in development application to select features to write.";
        private string selectedInterface;
        /// <summary>
        /// Backing field for Interfaces, assigned in the constructor before any handler that reads
        /// it is invoked directly.
        /// </summary>
        private NSComInterface.CommInterfaces interfaces;
        private NSFeatures.FeatureBase selectedFeature;
        private bool featureListVisible = false;
        private bool readEnable = false;
        private bool writeBatchEnable = false;
        private bool selectInterfaceEnable = true;
        /// <summary>
        /// Holds a WPF Visibility name as text; OnUpdaterStateEvent switches it between "Visible"
        /// and "Hidden".
        /// </summary>
        private string updateMenuItemVisibility = "Hidden";
        private bool _noFeatureForProgramVisible = false;
        /// <summary>
        /// Filled by AddEventLog on the UI dispatcher from both error and client log events;
        /// emptied by ClearLogCommandExecute and written out by SaveLogCommandExecute.
        /// </summary>
        public ObservableCollection<NSLogViewer.LogItem> Logs { get; } = new ObservableCollection<NSLogViewer.LogItem>();
        /// <summary>
        /// The log panel starts collapsed and ShowLogCommandExecute toggles it along with
        /// ShowLogChecked, so the two stay in step.
        /// </summary>
        private System.Windows.Visibility _logsVisibility = System.Windows.Visibility.Collapsed;
        private bool _showLogChecked = false;

        /// <summary>
        /// The most recent read task, kept so that an abort request from the waiting popup can
        /// reach it. It stays null until the first read starts.
        /// </summary>
        private NSComInterface.Nfc.Tasks.ReadTask readTask;

        // Interface selection model
        private NSComInterface.SelectInterfaceViewModel interfacesViewModel;

        /* Constructor Method */
        public DevelopmentWorkspace(Window ownerWindow)
        {
            // A new token is made for each workspace instance, so updater replies are matched to
            // this instance only.
            this.ftpToken = Guid.NewGuid().ToString();

            this.Ea = NSEventAggregator.MyEa.Instance;
            this.owner = ownerWindow;
            if(this.owner != null)
            {
                // Production mode depends only on the owner's type; a null owner or any other
                // window type leaves development mode.
                if(this.owner is ProductionWindow)
                {
                    this.IsProductionEnvironment = true;
                }
            }


            // The Memory-taking overload of MemoryChangedEventMethod is selected here;
            // WriteRequireChangedEventMethod ignores its string and only refreshes the title.
            Ea.GetEvent<NSEventAggregator.WriteRequireChangedEvent>().Subscribe(WriteRequireChangedEventMethod);
            Ea.GetEvent<NSEventAggregator.MemoryChangedEvent>().Subscribe(MemoryChangedEventMethod);
            // Error and client log events feed the same AddEventLog, so the log panel mixes both
            // streams in arrival order.
            Ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Subscribe(AddEventLog);
            Ea.GetEvent<NSEventAggregator.ClientLogEvent>().Subscribe(AddEventLog);
            Ea.GetEvent<NSEventAggregator.UpdaterStateEvent>().Subscribe(this.OnUpdaterStateEvent);
            // The workspace also receives its own UpdatePopup messages on this event;
            // WaitingWindowEventMethod ignores every direction except NotifyFromPopup.
            Ea.GetEvent<NSEventAggregator.WaitingWindowEvent>().Subscribe(this.WaitingWindowEventMethod);
            Ea.GetEvent<NSEventAggregator.SelectedInterfaceEvent>().Subscribe(this.SelectedInterfaceEventMethod);
            Ea.GetEvent<NSEventAggregator.DeviceScanning.NeedInterfaceChooseEvent>().Subscribe(this.NeedInterfaceChooseEventMethod);

            // Each Create method only wraps the matching execute and can-execute methods in a
            // RelayCommand. Several predicates read Interfaces or MyProject, which are assigned
            // further down.
            CreateNewProjectCommand();
            CreateLoadProjectCommand();
            CreateSaveProjectCommand();
            CreateAddVirtualDeviceCommand();
            CreateLoadFeaturesCommand();
            CreateSaveFeaturesCommand();
            CreateShowReportCommand();
            CreateShowENManualCommand();
            CreateShowPLManualCommand();
            CreateSelectInterfaceCommand();
            CreatePolishCommand(); 
            CreateEnglishCommand();
            CreateRussianCommand();
            CreateEditKeysCommand();
            CreateAboutCommand();
            CreateChangesCommand();
            CreateOpenUpdateCommand();
            CreateShowLogCommand();
            CreateClearLogCommand();
            CreateSaveLogCommand();
            CreateReadCommand();
            CreateWriteBatchCommand();

            // Initialises the three language check strings from the saved "localization" setting.
            SetIsCheckedLanguage();

            // Interfaces must exist before SelectedInterfaceEventMethod below queries the active
            // interface.
            Interfaces = new NSComInterface.CommInterfaces(Ea);
            UpdateMemoryView();
            SetErrorLabel("", false);
            RefreshButtonsAccessibility();
            // Runs the interface-selection handler by hand so the interface label,
            // IsValidInterface and command notices match whatever interface CommInterfaces reports
            // as active at start-up, which may be null.
            SelectedInterfaceEventMethod(Interfaces.GetActiveInterface());
            wnd = new NSWaitingFrame.WaitingWindow(this.Ea);
            // MyProject is assigned here, and UpdateTitle reads its file name and dirty flag, so
            // the project must be created before the title is built.
            MyProject = new NSProject.Project(this.Ea);
            UpdateTitle();

        }


        /*
         * 
         * WAITNG WINDOW SECTION
         * 
         */

        private void WaitingWindowEventMethod(NSEventAggregator.Arguments.WaitingWindowArgument arg)
        {
            // Only messages sent from the popup are handled. An abort both stops any running read
            // task and hides the popup; ReadTaskAbort later closes it again when the task reports
            // the abort.
            if(arg.Direction == NSEventAggregator.Arguments.WaitingWindowArgument.DirectionType.NotifyFromPopup)
            {
                if(arg.IsAbort)
                {
                    // readTask is null before the first read, so an abort at that point only hides
                    // the popup.
                    if(readTask != null)
                    {
                        readTask.Abort();
                    }
                    CloseWaitingWindow();
                }
            }
        }

        /// <summary>
        /// Publishes a visible UpdatePopup message carrying the text; the waiting window listens on
        /// the same event.
        /// </summary>
        private void ShowWaitingWindow(string text)
        {
            Ea.GetEvent<NSEventAggregator.WaitingWindowEvent>().Publish(new NSEventAggregator.Arguments.WaitingWindowArgument()
            {
                Direction = NSEventAggregator.Arguments.WaitingWindowArgument.DirectionType.UpdatePopup,
                IsVisible = true,
                Message = text
            });
        }

        /// <summary>
        /// Publishes a hidden UpdatePopup message with an empty text.
        /// </summary>
        private void CloseWaitingWindow()
        {
            Ea.GetEvent<NSEventAggregator.WaitingWindowEvent>().Publish(new NSEventAggregator.Arguments.WaitingWindowArgument()
            {
                Direction = NSEventAggregator.Arguments.WaitingWindowArgument.DirectionType.UpdatePopup,
                IsVisible = false,
                Message = ""
            });
        }



        /*
         * 
         * LOG SECTION
         * 
         */
        public Visibility LogsVisibility
        {
            // Bound visibility of the log panel, switched only through ShowLogCommandExecute.
            get => _logsVisibility;
            set
            {
                _logsVisibility = value;
                NotifyPropertyChanged("LogsVisibility");
            }
        }
        /*
         * 
         * PROJECT SECTION
         * 
         */
        public bool IsProjectLoaded
        {
            // True only when a project exists and has a source device. Only LoadProject raises a
            // change notice for it.
            get
            {
                if (MyProject != null && MyProject.SourceDevice != null)
                {
                    return true;
                }
                else return false;
            }
        }

        public NSProject.Project MyProject { get; set; }


        /// <summary>
        /// Passes through the project's source device, giving null when either the project or its
        /// device is null. UpdateFeaturesItems raises the change notice for it.
        /// </summary>
        public NSDevice.Device SourceDevice
        {
            get
            {
                if (this.MyProject != null && this.MyProject.SourceDevice != null)
                {
                    return this.MyProject.SourceDevice;
                }
                else return null;
            }
        }


        /*
         * 
         * DIAG MESSAGE SECTION
         * 
         */ 
        public string Version
        {
            // The setter stores the value without raising a change notice.
            get => version;
            set
            {
                this.version = value;
            }
        }
        public bool IsDiagPresent
        {
            get
            {
                // Derived from DiagnosticMessage and has no change notice of its own, so bindings
                // see a new value only when they read it again.
                return DiagnosticMessage.Length > 0;
            }
        }

        /// <summary>
        /// Written by SetErrorLabel. SelectedInterfaceEventMethod also raises its change notice.
        /// </summary>
        public string DiagnosticMessage
        {
            get { return diagnosticMessage; }
            set
            {
                this.diagnosticMessage = value;
                NotifyPropertyChanged("DiagnosticMessage");
            }
        }

        /*
         * 
         * ERROR LABEL SECTION
         * 
         */
        public string ErrorLabel
        {
            get => _errorLabel;
            set
            {
                _errorLabel = value;
                NotifyPropertyChanged("ErrorLabel");
            }
        }
        public string ErrorLabelColor
        {
            get => _errorLabelColor;
            set
            {
                _errorLabelColor = value;
                NotifyPropertyChanged("ErrorLabelColor");
            }
        }
        public string ErrorLabelBColor
        {
            get => _errorLabelBColor;
            set
            {
                _errorLabelBColor = value;
                NotifyPropertyChanged("ErrorLabelBColor");
            }
        }


        /*
         * 
         * MEMORY SECTION
         * 
         */
        public void UpdateMemoryView()
        {
            // Raises only the change notice; MemoryTableView rebuilds the text when the binding
            // reads it again.
            NotifyPropertyChanged("MemoryTableView");
        }

        public string MemoryTableView
        {
            get{
                // Prints the source device's IC memory. The fallback text is used when the project
                // has no source device.
                if (this.MyProject.SourceDevice != null)
                {
                    return this.MyProject.SourceDevice.IcMemory.Print();
                }
                else
                {
                    return "No memory available";
                }
            }
        }

        /*
         * 
         * INTERFACE SECTION
         * 
         */
        public void CheckIfSelectInterfaceNeeded()
        {
            // Opens the selection dialog only when CommInterfaces has set NeedInterfaceChoose;
            // ShowSelectInterfaceWindow clears that flag once the dialog closes.
            if (Interfaces.NeedInterfaceChoose)
            {
                ShowSelectInterfaceWindow();
            }
        }

        public bool IsValidInterface
        {
            get => isValidInterface;
            set
            {
                isValidInterface = value;
                NotifyPropertyChanged("IsValidInterface");
            }
        }

       
        /// <summary>
        /// When the auth module reports a level-1 key, the key container checks the hardware key
        /// that the features, cast to IAuth, return for the given level. The out message from that
        /// check is discarded. Without a level-1 key the method returns true for any level.
        /// </summary>
        private bool IsUserPasswordValid(int level)
        {
            if(this.MyProject.SourceDevice.Features.AuthModule.IsKeyLevel1Present)
            {
                string returnString;
                if (NSKeysContainer.Model.KeyContainer.Instance.CheckHardwareKey(((NSDevice.NSAuth.IAuth)MyProject.SourceDevice.Features).GetAuthKey(level), out returnString))
                {
                    
                    return true;
                }else
                {
                    return false;
                }
            }else
            {
                return true;
            }
        }


        /// <summary>
        /// The level argument is not read. The result is false when the device has no "Auth"
        /// feature; otherwise it is whether a level-1 key is present.
        /// </summary>
        private bool IsUserPasswordPresent(int level)
        {
            if(this.MyProject.SourceDevice.Features.HasFeature("Auth"))
            {
                return this.MyProject.SourceDevice.Features.AuthModule.IsKeyLevel1Present;
            }
            return false;
        }

        /// <summary>
        /// Raises change notices for the read and batch-write command properties. It is called
        /// whenever the active interface changes, since both can-execute checks depend on it.
        /// </summary>
        private void RefreshButtonsAccessibility()
        {
            NotifyPropertyChanged("ReadCommand");
            NotifyPropertyChanged("WriteBatchCommand");
        }

        /// <summary>
        /// An empty message forces the non-error style, so SetErrorLabel("", true) gives lime on
        /// transparent. SetErrorLabel("Timeout", true) gives white text on red, and
        /// SetErrorLabel("Done", false) gives lime on transparent.
        /// </summary>
        private void SetErrorLabel(string message, bool error)
        {
            this.DiagnosticMessage = message;
            if (!(this.DiagnosticMessage.Length > 0))
            {
                error = false;
            }

            if (!error)
            {
                this.ErrorLabelBColor = "Transparent";
                this.ErrorLabelColor = "Lime";
            }
            else
            {
                this.ErrorLabelColor = "White";
                this.ErrorLabelBColor = "Red";
            }
        }

        /// <summary>
        /// The Memory argument is not used. The title is refreshed first because its trailing "*"
        /// follows MyProject.IsDirty, and then the memory view is refreshed.
        /// </summary>
        private void MemoryChangedEventMethod(NSDevice.NSMemory.Memory mem)
        {
            UpdateTitle();
            MemoryChangedEventMethod();
        }

        private void WriteRequireChangedEventMethod(string s)
        {

            UpdateTitle();
        }


        /// <summary>
        /// The subscription above binds to the overload taking a Memory argument, which updates the
        /// title and calls this parameterless overload to refresh the memory view.
        /// </summary>
        private void MemoryChangedEventMethod()
        {
            UpdateMemoryView();
        }

        /// <summary>
        /// Set from each SelectedInterfaceEvent. The read and write commands query
        /// Interfaces.GetActiveInterface() directly rather than this property.
        /// </summary>
        public NSComInterface.Model.CommInterface ActiveInterface { get; set; }


        /// <summary>
        /// Display text built by UpdateInterfaceInfo, such as "NFC: " followed by the device name,
        /// or the NoInterfaceSelected resource text.
        /// </summary>
        public string SelectedInterface
        {
            get { return this.selectedInterface; }
            set
            {
                this.selectedInterface = value;
                this.NotifyPropertyChanged("SelectedInterface");
            }
        }
        /// <summary>
        /// The interface can arrive as null; UpdateInterfaceInfo handles that case. Command notices
        /// are raised last, after IsValidInterface has its new value.
        /// </summary>
        private void SelectedInterfaceEventMethod(NSComInterface.Model.CommInterface inter)
        {
            NotifyPropertyChanged("DiagnosticMessage");
            ActiveInterface = inter;
            UpdateInterfaceInfo(inter);
            RefreshButtonsAccessibility();

        }


        /// <summary>
        /// Example: an nfc interface whose selected device is named "Reader1" gives "NFC: Reader1",
        /// sets IsValidInterface to true, and logs the interface name with the device name and id.
        /// Each step is also written to the error log through the aggregator.
        /// </summary>
        private void UpdateInterfaceInfo(NSComInterface.Model.CommInterface inter)
        {
            Ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish("Update Interface Info");
            // Cleared first, so it stays false unless a selected device is found below.
            IsValidInterface = false;
            if (inter != null)
            {
                switch (inter.InterfaceType)
                {

                    case NSComInterface.Model.CommInterface.ComInterfaceT.nfc:
                        SelectedInterface = "NFC: ";
                        break;
                    case NSComInterface.Model.CommInterface.ComInterfaceT.dali:
                        SelectedInterface = "DALI: ";
                        break;
                }

                // An interface without a selected device still gets its type prefix, followed by
                // the NoInterfaceSelected text.
                NSComInterface.BaseComDevice device = inter.SelectedInterfaceDevice;
                if (device != null)
                {
                    SelectedInterface += device.Name;
                    IsValidInterface = true;
                    Ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish(
                        "Set communication interface to " + inter.Name + " [" + inter.SelectedInterfaceDevice.Name + " " + inter.SelectedInterfaceDevice.Id + "]");
                }
                else
                {
                    SelectedInterface += Properties.Resources.NoInterfaceSelected;
                    Ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish(
                        "no communication device selected");
                }

            }
            else
            {
                // With no interface at all, the label is just the NoInterfaceSelected text with no
                // type prefix.
                this.SelectedInterface = Properties.Resources.NoInterfaceSelected;
                Ea.GetEvent<NSEventAggregator.ErrorLogEvent>().Publish(
                    "No interface selected");
            }
        }


        /// <summary>
        /// The setter raises no change notice; it is assigned once in the constructor.
        /// </summary>
        public NSComInterface.CommInterfaces Interfaces
        {
            get { return interfaces; }
            set { interfaces = value; }
        }


        /*
         * 
         * FEATURE SECTION
         * 
         */

        public NSFeatures.FeatureBase SelectedFeature
        {
            // Set to the first listed feature by UpdateFeaturesItems, or to null when there is no
            // source device.
            get { return selectedFeature; }
            set
            {
                selectedFeature = value;
                this.NotifyPropertyChanged("SelectedFeature");
            }
        }


        /// <summary>
        /// Rebuilds the bound feature list from the current source device. In development mode the
        /// order is summary, traceability, auth, then each catalogue feature the device has. In
        /// production mode the list holds the auth module only if it is flagged for writing, then
        /// only the flagged catalogue features, each locked. Example: production, auth not flagged,
        /// two of five catalogue features flagged gives a list of two, with the first selected.
        /// </summary>
        private void UpdateFeaturesItems()
        {
            // Cleared first so that repeated calls, which happen after every load, read, close and
            // key change, never duplicate entries.
            Features.Clear();
            if (MyProject.SourceDevice != null)
            {
                if(!this.IsProductionEnvironment)
                {
                    this.Features.Add(MyProject.SourceDevice.Features.FeatureSummaryModule);
                    this.Features.Add(MyProject.SourceDevice.Features.TraceabilityModule);
                }

                if(this.IsProductionEnvironment)
                {
                    if(this.MyProject.SourceDevice.Features.AuthModule.WriteRequire)
                    {
                        this.Features.Add(MyProject.SourceDevice.Features.AuthModule);
                    }
                }else
                {
                    this.Features.Add(MyProject.SourceDevice.Features.AuthModule);
                }
                
                this.MyProject.SourceDevice.Features.UpdateUnLock();


                // Walking the global AvailableFeatures catalogue fixes the display order and looks
                // each feature up on the device by class name, so a device feature missing from
                // the catalogue is not listed.
                foreach (var item in NSFeatures.AvailableFeatures.Instance.Features)
                {
                    var myFeature = MyProject.SourceDevice.Features.GetFeature(item.ClassName);
                    if (myFeature != null)
                    {
                        if(this.IsProductionEnvironment)
                        {
                             if(myFeature.WriteRequire)
                              {
                                // In production the operator can write flagged features but cannot
                                // change their values.
                                myFeature.IsEditable = false;
                                this.Features.Add(myFeature);
                              }
                        }else
                        {
                            this.Features.Add(myFeature);
                        }
                    }
                }

                // The first entry becomes the selection so the detail view has something to show.
                if (Features != null && Features.Count > 0)
                {
                    this.SelectedFeature = this.Features[0];
                }

                // Called after the list is built and the selection is set.
                MyProject.SourceDevice.Features.UpdateFromModel();
                
                // With a source device, exactly one of the two visibility flags ends up true.
                // Without one, neither flag is changed and only the selection is cleared.
                if(Features.Count == 0)
                {
                    this.NoFeatureForProgramVisible = true;
                    this.FeatureListVisible = false;
                }
                else
                {
                    this.NoFeatureForProgramVisible = false;
                    this.FeatureListVisible = true;
                }
            }
            else
            {
                SelectedFeature = null;
            }

            // These notices and the memory refresh run in both branches, so an emptied project
            // also clears the bound views.
            NotifyPropertyChanged("Features");
            NotifyPropertyChanged("SourceDevice");
            MemoryChangedEventMethod();
        }

        public bool NoFeatureForProgramVisible
        {
            get => _noFeatureForProgramVisible;
            set{
                _noFeatureForProgramVisible = value;
                NotifyPropertyChanged("NoFeatureForProgramVisible");
            }
        }

        public bool FeatureListVisible
        {
            get => featureListVisible;
            set
            {
                featureListVisible = value;
                NotifyPropertyChanged("FeatureListVisible");
            }
        }




        /*
         * 
         * COMMAND SECTION
         * 
         */

        /*LOAD PROJECT*/
        public ICommand LoadProjectCommand { get; internal set; }
        /// <summary>
        /// Loading is always allowed; any unsaved work is handled by SaveAndCloseProject after a
        /// file is chosen.
        /// </summary>
        bool CanLoadProjectCommand(object obj)
        {
            return true;
        }
        void CreateLoadProjectCommand()
        {
            LoadProjectCommand = new NSRelayCommand.RelayCommand(LoadProjectCommandExecute, CanLoadProjectCommand);
        }
        /// <summary>
        /// Opens an *.mst picker. Cancelling returns before anything changes. Only after a file is
        /// chosen is the current project closed, with a save prompt if it is dirty, and the new one
        /// loaded.
        /// </summary>
        public void LoadProjectCommandExecute(object device)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                DefaultExt = "*.mst",
                Filter = "MSeT project files (*.mst)|*.mst"
            };
            bool? result = openFileDialog.ShowDialog();
            if (result == false)
            {
                return;
            }
            SaveAndCloseProject();
            LoadProject(openFileDialog.FileName);
        }

        /// <summary>
        /// Public entry point that takes a path. When Load reports failure, the title and feature
        /// list are not rebuilt, but IsProjectLoaded is announced either way.
        /// </summary>
        public void LoadProject(string path)
        {
            if (MyProject.Load(path))
            {
                this.UpdateTitle();
                this.UpdateFeaturesItems();
            }

            NotifyPropertyChanged("IsProjectLoaded");
        }




        /*SAVE PROJECT*/
        public ICommand SaveProjectCommand { get; internal set; }
        /// <summary>
        /// Saving is offered only for a project with a source device and unsaved changes.
        /// </summary>
        bool CanSaveProjectCommand(object obj)
        {
            if (MyProject != null && MyProject.SourceDevice != null && MyProject.IsDirty)
                return true;
            else return false;
        }
        void CreateSaveProjectCommand()
        {
            SaveProjectCommand = new NSRelayCommand.RelayCommand(SaveProjectCommandExecute, CanSaveProjectCommand);
        }
        /// <summary>
        /// The default file name comes from PrepareFileName, the same text UpdateTitle uses. The
        /// current feature list is passed to Save. The title is refreshed even when the dialog is
        /// cancelled. SaveAndCloseProject also calls this with the source device as the argument,
        /// which is not read.
        /// </summary>
        public void SaveProjectCommandExecute(object device)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog()
            {
                FileName = this.MyProject.PrepareFileName(),
                DefaultExt = "mst",
                Filter = "mst files (*.mst)|*.mst|All files (*.*)|*.*"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                MyProject.Save(saveFileDialog.FileName, Features, true);
            }
            UpdateTitle();
        }




        /*LOAD FEATURES*/
        public ICommand LoadFeaturesCommand { get; internal set; }
        /// <summary>
        /// Enabled only when there is a source device for the configuration to go into.
        /// </summary>
        bool CanLoadFeaturesCommand(object obj)
        {
            return MyProject.SourceDevice != null;
        }
        void CreateLoadFeaturesCommand()
        {
            LoadFeaturesCommand = new NSRelayCommand.RelayCommand(LoadFeaturesCommandExecute, CanLoadFeaturesCommand);
        }
        /// <summary>
        /// Reads an XML configuration into the current source device, then calls UpdateFromModel on
        /// its features. The feature list itself is not rebuilt here. Cancelling the picker leaves
        /// everything unchanged.
        /// </summary>
        public void LoadFeaturesCommandExecute(object device)
        {
            if (MyProject.SourceDevice != null)
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog()
                {
                    DefaultExt = "*.xml",
                    Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*"
                };
                bool? result = openFileDialog.ShowDialog();
                if (result == false)
                    return;
                new NSConfigXml.ConfigFileProcessor(this.Ea).LoadConfig(openFileDialog.FileName, this.MyProject.SourceDevice);
                this.MyProject.SourceDevice.Features.UpdateFromModel();
            }
        }




        /*SAVE FEATURES*/
        public ICommand SaveFeaturesCommand { get; internal set; }
        /// <summary>
        /// Enabled only when there is a source device to export.
        /// </summary>
        bool CanSaveFeaturesCommand(object obj)
        {
            return MyProject.SourceDevice != null;
        }
        void CreateSaveFeaturesCommand()
        {
            SaveFeaturesCommand = new NSRelayCommand.RelayCommand(SaveFeaturesCommandExecute, CanSaveFeaturesCommand);
        }
        /// <summary>
        /// The write-flag check comes first and shows its message box when nothing is flagged,
        /// including when there is no device. The save dialog opens only after that check passes.
        /// The current feature list is passed to SaveConfig with the device.
        /// </summary>
        public void SaveFeaturesCommandExecute(object device)
        {
            if(!CheckIfAnySelectedToWrite(true) )
                return;

            if (MyProject.SourceDevice != null)
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                {
                    DefaultExt = "xml",
                    Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*"
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    NSConfigXml.ConfigFileProcessor config = new NSConfigXml.ConfigFileProcessor(this.Ea);
                    config.SaveConfig(saveFileDialog.FileName, this.MyProject.SourceDevice, this.Features, true);
                }
                
            }
        }


        /*READ FROM DEVICE*/

        public bool ReadEnable
        {
            get { return readEnable; }
            set
            {
                readEnable = value;
                NotifyPropertyChanged("ReadEnable");
            }
        }
        public ICommand ReadCommand { get; internal set; }
        /// <summary>
        /// Needs only an active interface with a selected device; a loaded project is not required.
        /// </summary>
        bool CanReadCommand(object obj)
        {
            if (Interfaces.GetActiveInterface() != null && Interfaces.GetActiveInterface().SelectedInterfaceDevice != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        void CreateReadCommand()
        {
            ReadCommand = new NSRelayCommand.RelayCommand(ReadCommandExecute, CanReadCommand);
        }
        /// <summary>
        /// The label is cleared and the current project closed, with a save prompt, before the
        /// interface check. The project is therefore gone even when the check fails and the
        /// selection dialog opens instead. On success the read runs as a ReadTask with this
        /// workspace as listener, and its results arrive through the ReadTask callbacks at the end
        /// of the class.
        /// </summary>
        public void ReadCommandExecute(object device)
        {
            SetErrorLabel("", false);
            this.SaveAndCloseProject();

            if (Interfaces.Check())
            {
                // Empties the shared device registry before reading; ReadTaskInvalidInventory
                // later counts the devices in it to choose its message.
                NSDevice.Devices.Instance.Clear();
                ShowWaitingWindow("Reading...");

                // Kept in the readTask field so that an abort from the popup can reach this task.
                this.readTask = new NSComInterface.Nfc.Tasks.ReadTask(this.Ea, this, this.Interfaces.GetActiveInterface().SelectedInterfaceDevice, "");
                readTask.Run();

            }
            else
            {
                ShowSelectInterfaceWindow();
            }
        }


        /*SHOW REPORT*/
        public ICommand ShowReportCommand { get; internal set; }
        /// <summary>
        /// Enabled only while at least one programming report exists.
        /// </summary>
        bool CanShowReportCommand(Object obj)
        {
            return NSReport.ProgramingReports.AnyExists();
        }
        void CreateShowReportCommand()
        {
            ShowReportCommand = new NSRelayCommand.RelayCommand(ShowReportCommandExecute, CanShowReportCommand);
        }
        public void ShowReportCommandExecute(Object device)
        {
            // Opens the report view with a null argument.
            NSReport.ProgramingReports.ShowReport(null);
        }
        














        /// <summary>
        /// True when the auth module or any device feature has WriteRequire set. The loop has no
        /// early exit, which does not change the result. With no source device the result is false.
        /// showMessage decides whether a false result also shows the NoSelectToSave dialog; the
        /// can-execute predicate passes false so that evaluating it stays silent.
        /// </summary>
        private bool CheckIfAnySelectedToWrite(bool showMessage)
        {
            bool anySelected = false;
            if (MyProject.SourceDevice != null)
            {
                anySelected = this.MyProject.SourceDevice.Features.AuthModule.WriteRequire;
                foreach (NSFeatures.FeatureBase ft in this.MyProject.SourceDevice.Features.Features)
                {
                    if (ft.WriteRequire)
                    {
                        anySelected = true;
                    }
                }

            }

            if (!anySelected && showMessage)
            {
                NSWritingFrame.NoSelectToSaveMessageBox mes = new NSWritingFrame.NoSelectToSaveMessageBox();
                mes.ShowDialog();
            }
            return anySelected;
        }




        /*WRITE BATCH*/
        public bool WriteBatchEnable
        {
            // Backing value for WriteBatchEnable, with a change notice on each set.
            get { return writeBatchEnable; }
            set
            {
                writeBatchEnable = value;
                NotifyPropertyChanged("WriteBatchEnable");
            }
        }
        public ICommand WriteBatchCommand { get; internal set; }
        /// <summary>
        /// The conditions are joined with &amp;&amp;, so the feature scan in
        /// CheckIfAnySelectedToWrite runs only once a project, a device, an active interface and a
        /// selected interface device all exist.
        /// </summary>
        bool CanWriteBatchCommand(object obj)
        {
            if (MyProject != null && MyProject.SourceDevice != null && this.Interfaces.GetActiveInterface() != null && this.Interfaces.GetActiveInterface().SelectedInterfaceDevice != null && CheckIfAnySelectedToWrite(false))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        void CreateWriteBatchCommand()
        {
            WriteBatchCommand = new NSRelayCommand.RelayCommand(WriteBatchCommandExecute, CanWriteBatchCommand);
        }
        /// <summary>
        /// Re-checks the write flags with a message, since the command can run without its
        /// predicate. Level 1 is used in development and 0 in production. The writing model gets
        /// the selected interface device, the source device and the project path. The window is 860
        /// by 600, placed at the owner's top-left corner, and shown modally.
        /// </summary>
        public void WriteBatchCommandExecute(object device)
        {
            
            if (SelectedInterface != null && MyProject != null && MyProject.SourceDevice != null)
            {
                if (!CheckIfAnySelectedToWrite(true))
                {
                    return;
                }
                int level = 1;
                if(this.IsProductionEnvironment)
                {
                    level = 0;
                }
                NSWritingFrame.WritingFrameModel model = new NSWritingFrame.WritingFrameModel(Ea, level, this.Interfaces.GetActiveInterface().SelectedInterfaceDevice, MyProject.SourceDevice, MyProject.Path);
                

                NSWritingFrame.WritingFrameWindow writingFrameWindow = new NSWritingFrame.WritingFrameWindow()
                {
                    Owner = this.owner,
                    Width = 860,
                    Height = 600,
                    Top = owner.Top,
                    Left = owner.Left,
                    DataContext = model
                };

                writingFrameWindow.ShowDialog();
                
            }
        }

        /*EDIT KEYS*/
        public ICommand EditKeysCommand { get; internal set; }
        /// <summary>
        /// Key editing is always available.
        /// </summary>
        bool CanEditKeysCommand(object obj)
        {
            return true;
        }
        void CreateEditKeysCommand()
        {
            EditKeysCommand = new NSRelayCommand.RelayCommand(EditKeysCommandExecute, CanEditKeysCommand);
        }
        /// <summary>
        /// The workspace itself is passed to the keys view model, and the keys window is shown
        /// modally. KeyAdded at the end of this class rebuilds the feature list.
        /// </summary>
        public void EditKeysCommandExecute(object device)
        {
            NSKeysContainer.ViewModel.KeysViewModel model = new NSKeysContainer.ViewModel.KeysViewModel(this);
            NSKeysContainer.View.KeysWindow wnd = new NSKeysContainer.View.KeysWindow()
            {
                DataContext = model,
            };
            wnd.ShowDialog();
        }

        /// <summary>
        /// The string payload is not used; any such event opens the selection dialog.
        /// </summary>
        private void NeedInterfaceChooseEventMethod(string val)
        {
            //select interface here.
            ShowSelectInterfaceWindow();
        }

        /// <summary>
        /// The setter raises no change notice; the value only feeds CanSelectInterfaceCommand.
        /// </summary>
        public bool SelectInterfaceEnable
        {
            get { return selectInterfaceEnable; }
            set
            {
                selectInterfaceEnable = value;
            }
        }
        public ICommand SelectInterfaceCommand { get; internal set; }
        bool CanSelectInterfaceCommand(object obj)
        {
            return this.SelectInterfaceEnable;
        }
        void CreateSelectInterfaceCommand()
        {
            SelectInterfaceCommand = new NSRelayCommand.RelayCommand(SelectInterfaceCommandExecute, CanSelectInterfaceCommand);
        }
        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public void SelectInterfaceCommandExecute(object device)
        {
            ShowSelectInterfaceWindow();
        }


        /// <summary>
        /// The selection view model is created on first use and reused afterwards. It is refreshed
        /// before each showing so the device list is current. After the modal dialog closes, the
        /// feature list is rebuilt and NeedInterfaceChoose is cleared, whatever the user chose.
        /// </summary>
        private void ShowSelectInterfaceWindow()
        {
            if (this.interfacesViewModel == null)
            {
                interfacesViewModel = new NSComInterface.SelectInterfaceViewModel(this.Ea, this.Interfaces);
            }
            interfacesViewModel.RefreshCommandExecute(null);

            NSComInterface.SelectInterfaceWindow interfacesView = new NSComInterface.SelectInterfaceWindow
            {
                DataContext = this.interfacesViewModel
            };

            interfacesView.ShowDialog();
            UpdateFeaturesItems();
            this.Interfaces.NeedInterfaceChoose = false;
        }


        /*ENGLISH*/
        public string EnglishChecked { get; set; }
        /// <summary>
        /// The matching checked property holds "True" or "False" as text, set only by
        /// SetIsCheckedLanguage and without change notices.
        /// </summary>
        public ICommand EnglishCommand { get; internal set; }
        bool CanEnglishCommand(object obj)
        {
            return true;
        }
        void CreateEnglishCommand()
        {
            EnglishCommand = new NSRelayCommand.RelayCommand(EnglishCommandExecute, CanEnglishCommand);
        }
        /// <summary>
        /// Switches to the "en-GB" culture; the checked strings are not updated here.
        /// </summary>
        public void EnglishCommandExecute(object device)
        {
            ChangeLanguage("en-GB");
        }




        /*POLISH*/
        public string PolishChecked { get; set; }
        public ICommand PolishCommand { get; internal set; }
        bool CanPolishCommand(object obj)
        {

            return true;
        }
        void CreatePolishCommand()
        {
            PolishCommand = new NSRelayCommand.RelayCommand(PolishCommandExecute, CanPolishCommand);
        }
        /// <summary>
        /// Switches to the "pl-PL" culture.
        /// </summary>
        public void PolishCommandExecute(object device)
        {
            ChangeLanguage("pl-PL");
        }




        /*RUSSIAN*/
        public string RussianChecked { get; set; }
        public ICommand RussianCommand { get; internal set; }
        bool CanRussianCommand(object obj)
        {
            return true;
        }
        void CreateRussianCommand()
        {
            RussianCommand = new NSRelayCommand.RelayCommand(RussianCommandExecute, CanRussianCommand);
        }
        /// <summary>
        /// Switches to the "ru-RU" culture.
        /// </summary>
        public void RussianCommandExecute(object device)
        {
            ChangeLanguage("ru-RU");
        }




        /*SHOW LOG*/
        public bool ShowLogChecked
        {
            // Backing state for the log menu item, toggled by ShowLogCommandExecute.
            get => _showLogChecked;
            set
            {
                _showLogChecked = value;
                NotifyPropertyChanged("ShowLogChecked");
            }
        }
        public ICommand ShowLogCommand { get; internal set; }
        bool CanShowLogCommand(object obj)
        {
            return true;
        }
        void CreateShowLogCommand()
        {
            ShowLogCommand = new NSRelayCommand.RelayCommand(ShowLogCommandExecute, CanShowLogCommand);
        }
        /// <summary>
        /// The setter already raises ShowLogChecked, so the explicit notice sends it a second time.
        /// LogsVisibility then follows the new state: checked means Visible, unchecked means
        /// Collapsed.
        /// </summary>
        public void ShowLogCommandExecute(object device)
        {
            ShowLogChecked = !ShowLogChecked;
            NotifyPropertyChanged("ShowLogChecked");

            if (ShowLogChecked)
            {
                this.LogsVisibility = Visibility.Visible;
            }
            else
            {
                this.LogsVisibility = Visibility.Collapsed;
            }
        }




        /*ABOUT*/
        public ICommand AboutCommand { get; internal set; }
        bool CanAboutCommand(object obj)
        {
            return true;
        }
        void CreateAboutCommand()
        {
            AboutCommand = new NSRelayCommand.RelayCommand(AboutCommandExecute, CanAboutCommand);
        }
        public void AboutCommandExecute(object device)
        {
            MessageBox.Show("About command", "Wiadomość");
        }




        /*CHANGES*/
        public ICommand ChangesCommand { get; internal set; }
        bool CanChangesCommand(object obj)
        {
            return true;
        }
        void CreateChangesCommand()
        {
            ChangesCommand = new NSRelayCommand.RelayCommand(ChangesCommandExecute, CanChangesCommand);
        }
        /// <summary>
        /// Asks the updater for the change list, tagged with this workspace's token. The reply is
        /// handled in OnUpdaterStateEvent under CHANGES_READY.
        /// </summary>
        public void ChangesCommandExecute(object device)
        {
            Ea.GetEvent<NSEventAggregator.UpdaterTaskRequestEvent>().Publish(new NSEventAggregator.Arguments.UpdaterTaskRequestArg()
            {
                Token = this.ftpToken,
                Task = NSFtpUpdater.FtpUpdater.FtpUpdaterTask.GET_CHANGES
            });
        }




        /*CLEAR LOG*/
        public ICommand ClearLogCommand { get; internal set; }
        bool CanClearLogCommand(object obj)
        {
            return true;
        }
        void CreateClearLogCommand()
        {
            ClearLogCommand = new NSRelayCommand.RelayCommand(ClearLogCommandExecute, CanClearLogCommand);
        }
        /// <summary>
        /// Empties the bound collection and raises a Logs notice as well.
        /// </summary>
        public void ClearLogCommandExecute(object device)
        {
            this.Logs.Clear();
            NotifyPropertyChanged("Logs");
        }




        /*SAVE LOG*/
        public ICommand SaveLogCommand { get; internal set; }
        bool CanSaveLogCommand(object obj)
        {
            return true;
        }
        void CreateSaveLogCommand()
        {
            SaveLogCommand = new NSRelayCommand.RelayCommand(SaveLogCommandExecute, CanSaveLogCommand);
        }
        /// <summary>
        /// The dialog result is not checked; a file is written whenever a name was set. The chosen
        /// file is opened through the dialog and each log item is written as its ToString text on
        /// its own line.
        /// </summary>
        public void SaveLogCommandExecute(object device)
        {

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog()
            {
                Filter = "Text|*.txt",
                Title = "Save an txt File"
            };
            dialog.ShowDialog();

            if (dialog.FileName != "")
            {
                Stream fs = dialog.OpenFile();
                TextWriter log_file = new StreamWriter(fs);
                foreach (NSLogViewer.LogItem item in Logs)
                {
                    log_file.WriteLine(item.ToString());
                }
                // Closing the writer flushes the buffered lines to the file.
                log_file.Close();
                fs.Close();
            }

        }



        /*OPEN UPDATE*/
        public ICommand OpenUpdateCommand { get; internal set; }
        bool CanOpenUpdateCommand(object obj)
        {
            return true;
        }
        void CreateOpenUpdateCommand()
        {
            OpenUpdateCommand = new NSRelayCommand.RelayCommand(OpenUpdateCommandExecute, CanOpenUpdateCommand);
        }
        /// <summary>
        /// Refuses with a message box unless the process runs as administrator. Otherwise it opens
        /// the update window without blocking, owned by the workspace window and given the current
        /// version.
        /// </summary>
        public void OpenUpdateCommandExecute(object device)
        {
            if(!IsAdministrator())
            {
                MessageBox.Show(Properties.Resources.AdminRightsRequire);
                return;
            }

            NSUpdate.UpdateWindow wnd = new NSUpdate.UpdateWindow(Ea);
            NSUpdate.UpdateViewModel model = new NSUpdate.UpdateViewModel(this.Ea)
            {
                Version = this.Version,
            };
            wnd.DataContext = model;
            wnd.Owner = this.owner;
            wnd.Show();
        }








        /// <summary>
        /// Creates an in-memory device without reading hardware.
        /// </summary>
        public ICommand AddVirtualDeviceCommand { get; internal set; }
        bool CanAddVirtualDeviceCommand(object obj)
        {
            return true;
        }
        void CreateAddVirtualDeviceCommand()
        {
            AddVirtualDeviceCommand = new NSRelayCommand.RelayCommand(AddVirtualDeviceCommandExecute, CanAddVirtualDeviceCommand);
        }
        /// <summary>
        /// The command parameter is cast to string and becomes the device's first argument, so a
        /// non-string parameter throws InvalidCastException. The current project is closed, with a
        /// save prompt, before the virtual device is set. The title and features are then rebuilt
        /// for it.
        /// </summary>
        public void AddVirtualDeviceCommandExecute(object device)
        {
            this.SaveAndCloseProject();
            MyProject.SetVirtualDevice(new NSDevice.Device(this.Ea, (string)device, "1"));
            this.UpdateTitle();
            this.UpdateFeaturesItems();
        }









        /*NEW PROJECT*/
        public ICommand NewProjectCommand { get; internal set; }
        bool CanNewProjectCommand(object obj)
        {
            return true;
        }
        void CreateNewProjectCommand()
        {
            NewProjectCommand = new NSRelayCommand.RelayCommand(NewProjectCommandExecute, CanNewProjectCommand);
        }
        /// <summary>
        /// A new project here means closing the current one, with a save prompt, and showing the
        /// emptied feature list.
        /// </summary>
        public void NewProjectCommandExecute(object device)
        {
            this.SaveAndCloseProject();
            this.UpdateFeaturesItems();
        }







        /*SHOW PL MANUAL*/
        public ICommand ShowPLManualCommand { get; internal set; }
        bool CanShowPLManualCommand(object obj)
        {
            return true;
        }
        void CreateShowPLManualCommand()
        {
            ShowPLManualCommand = new NSRelayCommand.RelayCommand(ShowPLManualCommandExecute, CanShowPLManualCommand);
        }
        /// <summary>
        /// Looks for manual\mset_manual_pl.pdf in the folder of the running assembly. If the file
        /// is missing, nothing happens. UseShellExecute opens the file with the program the shell
        /// associates with PDF files.
        /// </summary>
        public void ShowPLManualCommandExecute(object device)
        {
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string directory = Path.GetDirectoryName(codeBase);
            string manualPath = Path.Combine(directory, "manual", "mset_manual_pl.pdf");
            if (File.Exists(manualPath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(manualPath) { UseShellExecute = true });
            }
        }




        /*SHOW EN MANUAL*/
        public ICommand ShowENManualCommand { get; internal set; }
        bool CanShowENManualCommand(object obj)
        {
            return true;
        }
        void CreateShowENManualCommand()
        {
            ShowENManualCommand = new NSRelayCommand.RelayCommand(ShowENManualCommandExecute, CanShowENManualCommand);
        }
        /// <summary>
        /// Same lookup as the Polish manual, using mset_manual_en.pdf.
        /// </summary>
        public void ShowENManualCommandExecute(object device)
        {
            string codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string directory = Path.GetDirectoryName(codeBase);
            string manualPath = Path.Combine(directory, "manual", "mset_manual_en.pdf");
            if (File.Exists(manualPath))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(manualPath) { UseShellExecute = true });
            }
        }

















        /*
         * HELPERS
         * 
         */

        private void SaveAndCloseProject()
        {
            // Answering Yes opens the save dialog, which can still be cancelled. After that the
            // project is always closed and replaced. Changes are therefore dropped when the user
            // answers No or cancels the dialog. The label is then cleared, a new Project is
            // created, and the feature list and title are rebuilt for it.
            if (MyProject.IsDirty)
            {
                MessageBoxResult result = MessageBox.Show(Properties.Resources.DoYouWantToSaveProject, Properties.Resources.Project, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (result == MessageBoxResult.Yes)
                {
                    SaveProjectCommandExecute(MyProject.SourceDevice);
                }
            }
            SetErrorLabel("", false);
            MyProject.Close();
            MyProject = null;
            MyProject = new NSProject.Project(this.Ea);
            UpdateFeaturesItems();
            UpdateTitle();
        }

        /// <summary>
        /// Example: a dirty project whose PrepareFileName gives "device_A" shows "device_A*"; once
        /// it is saved, the title drops the asterisk.
        /// </summary>
        private void UpdateTitle()
        {
            MyTitle = MyProject.PrepareFileName();
            if (MyProject.IsDirty)
            {
                MyTitle += "*";
            }

            NotifyPropertyChanged(MyTitle);
        }



        /// <summary>
        /// Stores the culture name under the "localization" setting and switches the resource
        /// culture. Resource strings read after this point, starting with the message box text,
        /// come in the new language.
        /// </summary>
        private void ChangeLanguage(string chooseLanguage)
        {
            Properties.Settings.Default["localization"] = chooseLanguage;
            CultureInfo culture = new CultureInfo(chooseLanguage);
            Properties.Resources.Culture = culture;
            string windowTitle = Properties.Resources.ChooseLanguageWindowTitle;
            string messageContent = Properties.Resources.ChooseLanguageWindowContent;
            MessageBox.Show(messageContent, windowTitle);
        }

        /// <summary>
        /// Both "en" and "en-GB" check English. Any other value, or no setting at all, falls to the
        /// default case and leaves all three "False".
        /// </summary>
        private void SetIsCheckedLanguage()
        {
            EnglishChecked = "False";
            PolishChecked = "False";
            RussianChecked = "False";
            switch ((string)Properties.Settings.Default["localization"])
            {
                case ("en"):
                    EnglishChecked = "True";
                    break;
                case ("en-GB"):
                    EnglishChecked = "True";
                    break;
                case ("pl-PL"):
                    PolishChecked = "True";
                    break;
                case ("ru-RU"):
                    RussianChecked = "True";
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Publishes a CHECK_UPDATE request tagged with this workspace's token. The answer arrives
        /// in OnUpdaterStateEvent and switches UpdateMenuItemVisibility.
        /// </summary>
        public void CheckUpdate()
        {
            Ea.GetEvent<NSEventAggregator.UpdaterTaskRequestEvent>().Publish(new NSEventAggregator.Arguments.UpdaterTaskRequestArg()
            {
                Token = this.ftpToken,
                Task = NSFtpUpdater.FtpUpdater.FtpUpdaterTask.CHECK_UPDATE
            });
        }

        /// <summary>
        /// The token is checked only for CHANGES_READY. Update-available and no-update results are
        /// accepted from any requester, and other results are ignored.
        /// </summary>
        private void OnUpdaterStateEvent(NSEventAggregator.Arguments.UpdaterStateArg arg)
        {
            switch (arg.Result)
            {
                case NSFtpUpdater.FtpUpdater.FtpUpdaterResult.CHANGES_READY:
                    {
                        if(!arg.Token.Equals(this.ftpToken))
                        {
                            break;
                        }

                        // Fills a modal changes window with the content from the updater
                        // singleton.
                        NSChangesWindow.ChangesWindow wnd = new NSChangesWindow.ChangesWindow();
                        wnd.Text.Clear();
                        wnd.Text.AppendText(NSFtpUpdater.FtpUpdater.Instance.GetChangesContent());

                        wnd.ShowDialog();
                        if (wnd != null)
                        {
                            wnd.Text.Clear();
                            wnd.Text.AppendText(NSFtpUpdater.FtpUpdater.Instance.GetChangesContent());
                        }
                    }
                    break;
                case NSFtpUpdater.FtpUpdater.FtpUpdaterResult.UPDATE_AVAILABLE:
                    this.UpdateMenuItemVisibility = "Visible";
                    break;
                case NSFtpUpdater.FtpUpdater.FtpUpdaterResult.NO_UPDATE_AVAILABLE:
                    this.UpdateMenuItemVisibility = "Hidden";
                    break;
            }
        }


        /// <summary>
        /// Checks whether the current Windows identity belongs to the built-in Administrators role.
        /// Under UAC a process that is not elevated usually reports false.
        /// </summary>
        public static bool IsAdministrator()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }



        /// <summary>
        /// Bound visibility name of the update menu item.
        /// </summary>
        public string UpdateMenuItemVisibility
        {
            get => updateMenuItemVisibility;
            set
            {
                updateMenuItemVisibility = value;
                NotifyPropertyChanged("UpdateMenuItemVisibility");
            }
        }


        /// <summary>
        /// Log events can come from any thread, so each entry is queued on the UI dispatcher with
        /// BeginInvoke rather than added directly. The UTC timestamp is taken when the queued work
        /// runs. Example entry: "12:00:00.000" followed by a tab and "Update Interface Info".
        /// </summary>
        private void AddEventLog(string log)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() => {
                string now = DateTime.UtcNow.ToString("HH:mm:ss.fff");
                Logs.Add(new NSLogViewer.LogItem() { Text = now + "\t" + log });
                this.NotifyPropertyChanged("Logs");
            }));
        }

     

        /// <summary>
        /// Runs synchronously on the UI dispatcher. The read device is taken only when the project
        /// has no source device, which holds after ReadCommandExecute has closed the previous
        /// project. If a device is already present, nothing in the block runs.
        /// </summary>
        public void ReadTaskMemorySuccess( NSDevice.Device driver)
        {
            Application.Current.Dispatcher.Invoke(() =>{
                if (MyProject.SourceDevice == null)
                {
                    // The project stores driver.Copy() rather than the driver object passed by the
                    // task.
                    MyProject.SourceDevice = driver.Copy();
                    this.UpdateTitle();
                    this.UpdateFeaturesItems();

                    Ea.GetEvent<NSEventAggregator.ClientLogEvent>().Publish(Properties.Resources.ReadMemorySuccess);
                    SetErrorLabel(Properties.Resources.ReadMemorySuccess, false);
                    CloseWaitingWindow();
                }
            });
        }

        /// <summary>
        /// An incorrect, unknown or unresolved device state reports UnrecognizedDevice; any other
        /// state reports the general reading error. The message is logged and shown in the red
        /// error style.
        /// </summary>
        public void ReadTaskMemoryFailed( NSDevice.Device driver)
        {
            Application.Current.Dispatcher.Invoke(() =>{
                CloseWaitingWindow();
                string msg = "";
                if( driver.State == NSDevice.Device.States.incorrect ||
                    driver.State == NSDevice.Device.States.unknown ||
                    driver.State == NSDevice.Device.States.unresolved)
                {
                    msg = Properties.Resources.UnrecognizedDevice;
                }else
                {
                    msg = Properties.Resources.ErrorWhileReadingDevice;
                }
                Ea.GetEvent<NSEventAggregator.ClientLogEvent>().Publish(msg);
                SetErrorLabel(msg, true);
            });
        }

        /// <summary>
        /// The count argument is not read; the message depends on the shared device registry
        /// instead. Example: two tags in the registry give TooManyDevicesInRFField, while zero or
        /// one give the general reading error.
        /// </summary>
        public void ReadTaskInvalidInventory(int count)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CloseWaitingWindow();
                string str = Properties.Resources.ErrorWhileReadingDevice;
                if (NSDevice.Devices.Instance.GetDevices().Count > 1)
                {
                    str = Properties.Resources.TooManyDevicesInRFField;
                }
                Ea.GetEvent<NSEventAggregator.ClientLogEvent>().Publish(str);
                SetErrorLabel(str, true);
            });
        }

        /// <summary>
        /// Reports a communication interface fault in the red style and in the client log.
        /// </summary>
        public void ReadTaskComDeviceProblem()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                CloseWaitingWindow();
                string str = Properties.Resources.CommunicationInterfaceProblem;
                SetErrorLabel(str, true);
                Ea.GetEvent<NSEventAggregator.ClientLogEvent>().Publish(str);
            });
        }

        /// <summary>
        /// Rebuilds the feature list from the project state left at the time of the abort, then
        /// shows the abort message and closes the popup.
        /// </summary>
        public void ReadTaskAbort()
        {
            Application.Current.Dispatcher.Invoke(() =>{
                this.UpdateFeaturesItems();
                string str = Properties.Resources.ReadingAbortedByUser;
                SetErrorLabel(str, true);
                Ea.GetEvent<NSEventAggregator.ClientLogEvent>().Publish(str);
                CloseWaitingWindow();
            });
        }

        /// <summary>
        /// Closes the popup first, then logs and shows the timeout message in the red style.
        /// </summary>
        public void ReadTaskTimeout()
        {
            Application.Current.Dispatcher.Invoke(() =>{
                CloseWaitingWindow();
                Ea.GetEvent<NSEventAggregator.ClientLogEvent>().Publish(Properties.Resources.OperationTimeout);
                string msg = Properties.Resources.OperationTimeout;
                SetErrorLabel(msg, true);
            });
        }

        /// <summary>
        /// Saves or closes the project with the usual prompt, then publishes a hidden popup message
        /// with Dispose set, which ShowWaitingWindow and CloseWaitingWindow never set.
        /// </summary>
        internal void Close()
        {
            SaveAndCloseProject();
          
            Ea.GetEvent<NSEventAggregator.WaitingWindowEvent>().Publish(new NSEventAggregator.Arguments.WaitingWindowArgument()
            {
                Direction = NSEventAggregator.Arguments.WaitingWindowArgument.DirectionType.UpdatePopup,
                IsVisible = false,
                Message = "",
                Dispose = true
            });
        }

        /// <summary>
        /// Rebuilds the feature list after a key is added; that rebuild also refreshes the memory
        /// view.
        /// </summary>
        public void KeyAdded()
        {
            this.UpdateFeaturesItems();
        }
    }
}
