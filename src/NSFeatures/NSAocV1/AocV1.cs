namespace mset.NSFeatures.NSAocV1
{
    using mset.NSConfigXml;
    using mset.NSDevice;
    using mset.NSRelayCommand;
    using System.Windows.Input;
    using System.Xml.Linq;

    /// <summary>
    /// Output current of the driver, read and written through IAocV1 in the driver's own
    /// calibration.
    /// </summary>
    public class AocV1 : FeatureBase
    {
        public AocV1()
        {
            FullName = Properties.Resources.FeatureAOCLongName;
            Name = Properties.Resources.FeatureAOCShortName;
            IsCopyable = true;
            IsSaveable = true;
            IsProtectable = true;
            IsEditable = true;
            CreateFinishedEditingCommand();
        }

        /// <summary>
        /// True while the editor's text box has the focus; a typed value goes to the model at once,
        /// and the model does not overwrite the value being typed.
        /// </summary>
        public bool StartEditing { get; set; }

        private int current;
        public int Current
        {
            get { return current; }
            set
            {
                current = value;
                if (StartEditing)
                {
                    ((IAocV1)Model).SetAOCCurrent(value);
                }
                NotifyPropertyChanged("Current");
            }
        }

        public string Unit => ((IAocV1)Model).GetAOCUnit();

        public int MinCurrent => ((IAocV1)Model).GetAOCMinCurrent();

        public int MaxCurrent => ((IAocV1)Model).GetAOCMaxCurrent();

        public override void UpdateFromModel()
        {
            if (!StartEditing && ((IAocV1)Model).IsAOCInitialized())
            {
                Current = ((IAocV1)Model).GetAOCCurrent();
            }
        }

        public ICommand FinishedEditingCommand { get; internal set; }

        private bool CanFinishedEditingCommand(object obj)
        {
            return true;
        }

        private void CreateFinishedEditingCommand()
        {
            FinishedEditingCommand = new RelayCommand(FinishedEditingCommandExecute, CanFinishedEditingCommand);
        }

        /// <summary>
        /// Writes the edited value to the model and shows what the model holds after its rounding
        /// and limits.
        /// </summary>
        public void FinishedEditingCommandExecute(object sender)
        {
            ((IAocV1)Model).SetAOCCurrent(Current);
            UpdateFromModel();
        }

        /// <summary>
        /// Up and Right step the value up by one, Down and Left down by one, and commit it.
        /// </summary>
        public void SliderKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Right:
                    Current = Current + 1;
                    break;
                case Key.Down:
                case Key.Left:
                    Current = Current - 1;
                    break;
                default:
                    return;
            }
            FinishedEditingCommandExecute(null);
        }

        /// <summary>
        /// Each driver converts the current with its own calibration.
        /// </summary>
        public override void Copy(DeviceFeatures source)
        {
            ((IAocV1)Model).SetAOCCurrent(((IAocV1)source).GetAOCCurrent());
            UpdateFromModel();
        }

        public override void ImportFromXml(XElement xml)
        {
            XmlParameterValue parameters = new XmlParameterValue(xml);
            XmlParameterValue currentParameter = parameters.GetInner("current");
            if (currentParameter != null && currentParameter.HasValue())
            {
                ((IAocV1)Model).SetAOCCurrent(currentParameter.GetInt());
                UpdateFromModel();
            }
            XmlParameterValue toSaveParameter = parameters.GetInner("toSave");
            if (toSaveParameter != null && toSaveParameter.HasValue())
            {
                WriteRequire = toSaveParameter.GetBool();
            }
        }

        public override XElement ExportToXml()
        {
            XElement xml = new XElement(ClassName);
            XElement currentParameter = new XElement("parameter");
            currentParameter.SetAttributeValue("name", "current");
            currentParameter.SetAttributeValue("value", Current);
            currentParameter.SetAttributeValue("unit", Unit);
            xml.Add(currentParameter);
            XElement toSaveParameter = new XElement("parameter");
            toSaveParameter.SetAttributeValue("name", "toSave");
            toSaveParameter.SetAttributeValue("value", WriteRequire);
            xml.Add(toSaveParameter);
            return xml;
        }
    }
}
