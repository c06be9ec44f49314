/*
 * Base for every device feature view model. Each subclass is identified by its runtime type name,
 * which carries a version number after its last capital V. Assigning Model binds the feature to a
 * DeviceFeatures object. The subclass's UpdateFromModel then runs at assignment if the model
 * reports the feature as initialized, and again on every model property change. WriteRequire
 * changes are broadcast through the shared event aggregator, and XML import and export are left to
 * subclasses.
 */
namespace mset.NSFeatures
{
    using mset.NSDevice;
    using mset.NSRelayCommand;
    using mset.NSViewModelBase;
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using System.Xml.Linq;

    public abstract class FeatureBase : ViewModelBase
    {
        private bool writeRequire;

        public string Name { get; set; }

        public string ClassName
        {
            get { return this.GetType().Name; }
        }

        public string ClassNameWithoutVersion
        {
            // "TimeOperationV1" gives "TimeOperation"; a name with no capital V makes Substring
            // throw ArgumentOutOfRangeException.
            get { return ClassName.Substring(0, ClassName.LastIndexOf('V')); }
        }

        public Prism.Events.IEventAggregator Ea
        {
            get;
            set;
        }

        public string InterfaceName
        {
            // For example "IOnOffCountV1", which is the interface that subclasses cast Model to.
            get { return "I" + ClassName; }
        }

        public bool MayHavePermissions { get; set; } = false;

        public bool IsSaveable { get; set; } = false;

        public bool IsProtectable { get; set; } = false;

        public FeatureBase()
        {
            // Ea must be set before WriteRequire is ever assigned, because its setter publishes
            // through it.
            Ea = mset.NSEventAggregator.MyEa.Instance;
            CreateCopyRequireCommand();
            AuthorizationData = new AuthData(this);
            NotifyPropertyChanged("WriteRequire");
        }

        public AuthData AuthorizationData
        {
            get;
            set;
        }

        public bool WriteRequire
        {
            get { return writeRequire; }
            set
            {
                writeRequire = value;
                NotifyPropertyChanged("WriteRequire");
                // Published with an empty payload on every assignment, even when the value is
                // unchanged.
                Ea.GetEvent<NSEventAggregator.WriteRequireChangedEvent>().Publish("");
            }
        }

        private bool _isCopyable = false;
        public bool IsCopyable
        {
            get => _isCopyable;
            set
            {
                _isCopyable = value;
                NotifyPropertyChanged("IsCopyable");
            }
        }

        public bool IsEditable { get; set; } = false;

        private bool _isUnlock = false;
        public bool IsUnlock
        {
            get => _isUnlock;
            set
            {
                _isUnlock = value;
                NotifyPropertyChanged("IsUnlock");
            }
        }

        private string fullName;
        public string FullName
        {
            get { return fullName; }
            set
            {
                fullName = value;
                NotifyPropertyChanged("FullName");
            }
        }
        private bool toSave;
        public bool ToSave
        {
            get { return toSave; }
            set
            {
                toSave = value;
                NotifyPropertyChanged("ToSave");
            }
        }

        private DeviceFeatures _model;
        public DeviceFeatures Model
        {
            get { return _model; }
            set
            {
                // The old model is detached first, so it no longer triggers UpdateFromModel; if
                // the new value is null, the exception leaves the feature with no model.
                if (_model != null)
                {
                    _model.PropertyChanged -= ModelChanged;
                    _model = null;
                }

                _model = value ?? throw new ArgumentNullException("Model in " + Name + " feature is null"); 
                
                _model.PropertyChanged += ModelChanged;
                // Refreshes now only if the model already holds this feature's data; later
                // refreshes come from ModelChanged.
                if (_model.IsFeatureInitialize(this))
                {
                    UpdateFromModel();
                }
            }
        }
                
        private void ModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts to any property name, so every model change reruns the whole refresh.
            UpdateFromModel();
        }

        public bool IsEditor { get; set; }

        public ICommand CopyRequireCommand { get; internal set; }

        private bool CanCopyRequireCommand(object obj)
        {
            return true;
        }

        private void CreateCopyRequireCommand()
        {
            this.CopyRequireCommand = new RelayCommand(CopyRequireCommandExecute, CanCopyRequireCommand);
        }

        public void CopyRequireCommandExecute(object device)
        {
            // Each execution flips the flag, so two runs restore it.
            WriteRequire = !WriteRequire;
        }

        public int GetVersion()
        {
            string className = ClassName;
            // Follows the same rule as ClassNameWithoutVersion: "OnOffCountV1" yields 1, and text
            // after the V that is not an integer yields 0.
            string computedVersion = className.Substring(className.LastIndexOf('V') + 1);
            int value = 0;
            if (int.TryParse(computedVersion, out value))
            {
                return value;
            }
            return 0;
        }

        public void ImportXml(XElement xml)
        {
            ImportFromXml(xml);
        }

        public abstract void ImportFromXml(XElement xml);
        

        public string ExportXml()
        {
            string xmlString = "";
            // Turns the XElement from the subclass into its XML text.
            xmlString += ExportToXml();

            return xmlString;
        }

        public abstract XElement ExportToXml();

        public abstract void Copy(DeviceFeatures source);

        public abstract void UpdateFromModel();
    }
}
