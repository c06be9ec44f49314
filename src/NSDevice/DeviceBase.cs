/*
 * Abstract root for per-NC/version device descriptions, which DeviceBaseFactory creates from the
 * class name. Subclasses give the memory geometry. The version and the name without version are
 * parsed from the concrete class name.
 */
using mset.NSEventAggregator;
using mset.NSViewModelBase;
using Prism.Events;
using System;
using System.Linq;

namespace mset.NSDevice
{
    public abstract class DeviceBase : ViewModelBase
    {
        public DeviceBase()
        {
            // Takes the shared aggregator singleton rather than the one the device holds.
            Ea = MyEa.Instance;
        }

        public abstract int GetMemoryBlockSize();
        public abstract int GetMemorySizeInBlocks();

        public IEventAggregator Ea { get; set; }

        private string _name;
        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public int GetVersion()
        {
            var className = this.ClassName;
            // If the name has no 'V', idx is -1 and the digit scan starts at the first character.
            var idx = className.LastIndexOf("V");

            // "NC10120102V1Base" gives "1": the digits that follow the last 'V'.
            var verNumString = new string(className.Substring(idx + 1).TakeWhile(char.IsDigit).ToArray());
            int num;
            if (int.TryParse(verNumString, out num))
            {
                return num;
            }
            else return 0;
        }

        public string ClassName { get { return GetType().Name; } }

        public string ClassNameWithoutVersion
        {
            get
            {
                // "NC10120102V1Base" gives "NC10120102". A name without 'V' makes Substring throw
                // ArgumentOutOfRangeException.
                return ClassName.Substring(0, ClassName.LastIndexOf("V"));
            }

        }

    }
}
