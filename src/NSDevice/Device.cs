/*
 * Models one device, either physical or virtual, as a bindable view model. A physical device is
 * built from an IC object, which sets the block size of its memory. A virtual device is built from
 * an NC string and a version, which pick a concrete base class by name. ResolveHeader reads the
 * header block from memory to get NC and version, then builds Base and Features by reflection.
 * Features then supply batch, serial and the addresses that must be read. Setting State also sets
 * a coarser UIState, which drives the display text, and Copy and Equals work on memory contents
 * plus write-require flags.
 */
using System.Collections.Generic;
using mset.NSDevice.NSMemory;
using System;
using Prism.Events;
using mset.NSMemoryIc;
using mset.NSViewModelBase;
using mset.NSEventAggregator;

namespace mset.NSDevice
{
    public class Device : ViewModelBase
    {
        #region static memebers
        /// <summary>
        /// These limits are public and static, so changing one changes it for every device at once.
        /// </summary>
        public static int MaxInvalidWriteCounter = 5;
        public static int MaxInvalidCrcCounter = 5;
        public static int MaxInvalidIsoCounter = 5;
        public static int MaxFixCounter = 100;

        public enum States
        {
            // Unititialized device
            unresolved,
            // Reading in progres
            unread,
            // Device succefully read
            readed,
            // Product is not programed
            unprogrammed,
            // Programming successful
            programmed,
            // Compare registers Failed
            unverified,
            verified,
            fix,
            broken,
            incorrect,
            /// <summary>
            /// datau zarizeni nelze smazat, uzamceno heslem
            /// </summary>
            isProtected,
            isMismatch,
            /// <summary>
            /// Device wasn't programmed correctly
            /// </summary>
            unknown

        }
        #endregion static memebers
        private bool _nfcException = false;

        protected IEventAggregator Ea = null;

        /// <summary>
        /// Returns "-" until Features and its traceability module exist, for example before
        /// ResolveHeader has succeeded.
        /// </summary>
        public string Batch
        {
            get
            {
                if (Features != null && Features.TraceabilityModule != null)
                {
                    return Features.TraceabilityModule.BatchNumber;
                }
                else { return "-"; }
            }
        }

        public string Serial
        {
            get
            {
                if (Features != null && Features.TraceabilityModule != null)
                {
                    return Features.TraceabilityModule.SerialNumber;
                }
                else { return "-"; }
            }
        }

        public bool Programmed
        {
            get
            {
                return (this.State == States.programmed);
            }
        }

        /// <summary>
        /// Batch, Serial and Programmed are computed and have no setters that could notify. Callers
        /// run this after memory, features or state change so that bound views read every value
        /// again.
        /// </summary>
        public void Invalidate()
        {
            NotifyPropertyChanged("Batch");
            NotifyPropertyChanged("Serial");
            NotifyPropertyChanged("Programmed");
            NotifyPropertyChanged("UIState");
            NotifyPropertyChanged("IsAvailable");
        }

        /// <summary>
        /// Unlike the CRC and ISO counters, this counter's property setter raises no change
        /// notification.
        /// </summary>
        private int invalidWriteCounter = 0;

        private int _invalidCrcCounter = 0;
        public int InvalidCrcCounter
        {
            get => _invalidCrcCounter;
            set
            {
                _invalidCrcCounter = value;
                NotifyPropertyChanged("InvalidCrcCounter");
            }
        }

        public int InvalidWriteCounter
        {
            get
            {
                return invalidWriteCounter;
            }
            set
            {
                invalidWriteCounter = value;
            }
        }

        private int _isoErrorCounter = 0;
        public int IsoErrorCounter
        {
            get => _isoErrorCounter;
            set
            {
                _isoErrorCounter = value;
                NotifyPropertyChanged("IsoErrorCounter");
            }
        }

        /// <summary>
        /// Is seting by commstate.
        /// </summary>
        public bool NfcException
        {
            get => _nfcException;
            set
            {
                _nfcException = value;
                NotifyPropertyChanged("NfcException");
            }
        }

        /// <summary>
        /// All device memory - Header, Register, FreeBlock.
        /// </summary>
        public Memory IcMemory { get; set; }
                                            
        /// <summary>
        /// Source for Features.
        /// </summary>
        public DeviceBase Base { get; set; }

        private DeviceFeatures features = null;
        /// <summary>
        /// The setter announces only "Features"; values derived from it, such as Batch and Serial,
        /// refresh only through Invalidate.
        /// </summary>
        public DeviceFeatures Features
        {
            get
            {
                return this.features;
            }

            set
            {
                this.features = value;
                this.NotifyPropertyChanged("Features");
            }
        }

        /// <summary>
        /// Returns an empty list, never null, while Features is unresolved, so callers can iterate
        /// the result right away.
        /// </summary>
        public List<int> GetAllRequireDataAdresses()
        {

            var lst = new List<int>();
            if (Features!= null)
            {
               lst= Features.GetAllRequireDataAdresses();
            }
           
            return lst;
        }
        /// <summary>
        /// This mark is for generating report, as devices, that left, will be not marked as available. 
        /// </summary>
        public bool MarkAsAvailable { get; set; }

        private bool _isAvailable = false;       
        /// <summary>
        /// Devices.FinishInventory copies MarkAsAvailable into this property at the end of an
        /// inventory round.
        /// </summary>
        public bool IsAvailable
        {
            get => _isAvailable;
            set
            {
                _isAvailable = value;
                NotifyPropertyChanged("IsAvailable");
            }
        }

         private IcBase ic = null;

        public IcBase Ic
        {
            get { return ic; }
            // Only the physical constructor calls this setter. The IC must not be null, because
            // its block size is read at once to size IcMemory. A second assignment throws, because
            // InitIcMemory refuses to replace existing memory.
            private set
            {
                ic = value;
                InitIcMemory((int)(ic.GetBlockSize()));
                NotifyPropertyChanged("Ic");
            }
        }

        /// <summary>
        /// Memory is created once, with this device's event aggregator (possibly null) and a back
        /// reference to the device as Parent. Ea must therefore be assigned before this runs.
        /// </summary>
        private void InitIcMemory(int blockSize)
        {
            if (IcMemory == null)
            {
                IcMemory = new Memory(Ea, blockSize);
                IcMemory.Parent = this;
            }
            else
            {
                throw new Exception("Setting the IcBase in the Device twice is unsuported");
            }
        }

        #region STATE

        /// <summary>
        /// A new device starts unresolved, which the State setter would map to the UIState default
        /// of unprogrammed.
        /// </summary>
        private States _state = States.unresolved;
        public States State
        {
            get => _state;

            // Each State value maps to a UIState. For example, setting broken shows unprogrammed,
            // while programmed, isProtected and isMismatch pass through unchanged. unknown has no
            // case, so UIState keeps its previous value while State changes. Only the UIState
            // setter raises the UIStateString notification.
            set
            {
                _state = value;
                switch (_state)
                {
                    case States.unresolved:
                    case States.unread:
                    case States.readed:
                    case States.unprogrammed:
                    case States.unverified:
                    case States.verified:
                    case States.fix:
                    case States.broken:
                    case States.incorrect:
                        UIState = States.unprogrammed;
                        break;
                    case States.programmed:
                        UIState = States.programmed;
                        break;
                    case States.isProtected:
                        UIState = States.isProtected;
                        break;
                    case States.isMismatch:
                        UIState = States.isMismatch;
                        break;
                }
                NotifyPropertyChanged("State");
            }
        }


        /// <summary>
        /// Only four values ever come from State, but the public setter accepts any member, which
        /// is why UIStateString handles unresolved and unknown too.
        /// </summary>
        private States _uiState = States.unprogrammed;//novy stav, ktery se bude zobrazovat v UI. Dessable action. reset

        //Novy stav, ktery se bude zobrazovat v UI. Dessable action. reset
        public States UIState
        {
            get => _uiState;
            set
            {
                _uiState = value;
                NotifyPropertyChanged("UIState");
                NotifyPropertyChanged("UIStateString");
            }
        }

        public string UIStateString
        {
            get
            {
                // unresolved and isMismatch share the invalid-type text. Any member not listed,
                // such as broken set directly, falls to the unknown text.
                switch (_uiState)
                {
                    case States.unprogrammed:
                        return mset.Properties.Resources.UnprogrammedState;
                    case States.programmed:
                        return mset.Properties.Resources.ProgrammedState;
                    case States.isProtected:
                        return mset.Properties.Resources.ProtectedState;
                    case States.unresolved:
                    case States.isMismatch:
                        return mset.Properties.Resources.InvalidTypeState;
                    case States.unknown:
                        return mset.Properties.Resources.UnknownState;
                    default:
                        return mset.Properties.Resources.UnknownState;
                }
            }
        }
        #endregion STATE

        /// <summary>
        /// Like InvalidWriteCounter, this property raises no change notification.
        /// </summary>
        private int fixCounter = 0;
        //not neccessary for device internal logic, just count fix attempts
        public int FixCounter
        {
            get
            {
                return fixCounter;
            }
            set
            {
                fixCounter = value;
            }
        }


        #region HEADER - required for mapping NC and version to virtual device.


        private string _nc = null;

        /// <summary>
        /// Nc string is parsed from ic`s header
        /// </summary>
        public string Nc
        {
            get => _nc;
            // Notifies FullNc because FullNc is derived from Nc. The "Nc" notification itself is
            // raised by ResolveHeader.
            private set
            {
                _nc = value;
                this.NotifyPropertyChanged("FullNc");
            }
        }

        /// <summary>
        /// Prefixes "10" to Nc, so Nc "120102" gives "10120102". A null or empty Nc gives "".
        /// </summary>
        public string FullNc
        {
            get
            {
                if(Nc !=null && Nc != string.Empty)
                {
                    return "10"+Nc;
                }
                else return "";
            }
        }

        /// <summary>
        /// Filled either from the header register in ResolveHeader or from the parsed version
        /// string of the virtual constructor.
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// Device specification NC + version.
        /// For displaying in UI.
        /// </summary>
        public string Name
        {
            get
            {
                if (Base != null)
                {
                    return Base.Name;
                }
                else
                {
                    return "Device not recognized";
                }
            }
        }

        /// <summary>
        /// For acessing header register and resolve Nc and version.
        /// </summary>
        /// <returns></returns>
        public bool ResolveHeader()
        {
            // Resolution happens at most once per device. A false result means either that the
            // device is already resolved or that resolution failed, and the result alone doesn't
            // tell which.
            if (Base != null || Features != null)
            {
                return false; /* No need to set it up, if it is already set*/
            }
            // Ic and IcMemory are both used here, so this needs a physical device whose IC has
            // been set.
            Block headerBlock = IcMemory.GetRegister((int)Ic.GetHeaderAddress());

            // An absent or all-zero header block counts as not yet read. Nothing is set in that
            // case, so the call can be repeated after the header register is read.
            if (Ic != null && headerBlock != null && !headerBlock.IsZero())
            {
                // HeaderResolver builds NC from the top three bits of byte 0 plus bytes 1 to 3,
                // and takes the version from the low five bits of byte 0.
                Nc = HeaderResolver.GetHeaderNc(headerBlock);
                Version = HeaderResolver.GetHeaderVersion(headerBlock);
                // If no class matches this NC and version, Base stays null and false is returned.
                // Nc and Version keep their new values, and a later call tries the lookup again.
                Base = DeviceBaseFactory.Get(Nc, Version);
                if (Base != null)
                {
                    // Returns true once Base exists, even if no matching features class is found
                    // and Features stays null.
                    Features = DeviceFeatureFactory.Get(this);
                    NotifyPropertyChanged("Nc");
                    NotifyPropertyChanged("Name");
                    return true;
                }
            }
            return false;//Cant't resolve Nc
        }

        #endregion HEADER

        /// <summary>
        /// Id with unique don't care area (filled by zeroz)
        /// </summary>
        public string Uuid
        {
            get
            {
                if (IsVirtual)
                {
                    return "Virtual device";
                }
                else if (Ic != null)
                {
                    return Ic.Uuid;
                }
                else
                {
                    return "Uuid is not available";
                }
            }
        }

        /// <summary>
        /// For sqlite.
        /// </summary>
        /// <returns></returns>
        public string GetUid()
        {
            return this.Uuid;
        }


        public bool IsVirtual { get; set; } = false;

        public string DiagnosticMessage { get; set; }

        #region XTOR
        /// <summary>
        /// Real physical device
        /// </summary>
        /// <param name="ic"></param>
        public Device(IEventAggregator ea, IcBase ic)
        {
            this.Ea = ea;
            // The handler ignores which memory changed, so any MemoryChangedEvent on the
            // aggregator makes this device announce "Device".
            Ea?.GetEvent<MemoryChangedEvent>().Subscribe(MemoryChangedEventMethod);
            // Ic is assigned after Ea because its setter passes Ea into the new memory.
            this.Ic = ic;
            IsVirtual = false;
            this.State = States.unresolved;
            NotifyPropertyChanged("Name");
        }
        /// <summary>
        /// Virtual device
        /// </summary>
        /// <param name="nc"></param>
        /// <param name="version"></param>
        public Device(IEventAggregator ea, string nc, string version)
        {
            this.Ea = ea;
            this.IsVirtual = true;
            this.Nc = nc;
            int verNum;
            // A version string that doesn't parse leaves verNum at 0, so the lookup uses version
            // 0.
            int.TryParse(version, out verNum);
            this.Version = verNum;
            this.Base = DeviceBaseFactory.Get(Nc, Version);
            // A matching base class must exist, because its block size is read immediately to
            // create memory.
            InitIcMemory(Base.GetMemoryBlockSize());
            // No physical read happens for a virtual device, so it starts as readed, which UIState
            // shows as unprogrammed.
            this.State = States.readed;
            NotifyPropertyChanged("Name");
        }

        private void MemoryChangedEventMethod(Memory mem)
        {
            NotifyPropertyChanged("Device");
        }

        /// <summary>
        /// Builds Features directly from Nc and Version without reading a header. With isVirtual
        /// set, the feature model fills in the virtual device's content.
        /// </summary>
        public void Init(bool isVirtual)
        {
            Features = DeviceFeatureFactory.Get(this);
            if (isVirtual)
            {
                Features.FillVirtualDevice();
            }
        }
                        #endregion
        
        public Device Copy()
        {
            // Uses the virtual constructor, so the copy has IsVirtual set and the Uuid "Virtual
            // device" whatever the source was.
            Device newDevice = new Device(Ea, this.Nc, this.Version.ToString());
            newDevice.Init(false);
            // Features are built before the memory content is copied in. After the copy, Parent is
            // set again so that the copied memory points back to the new device.
            newDevice.IcMemory.SetMemory(this.IcMemory);
            newDevice.IcMemory.Parent = newDevice;
            newDevice.Features.CopyWriteRequire(this.Features);
            return newDevice;
        }

        /// <summary>
        /// Compare write requirements and memory content of 2 devices.
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool Equals(Device dev)
        {
            // Write-require flags are compared before memory, so differing flags make devices
            // unequal even with identical memory. Without features only memory is compared. Two
            // devices whose memory is null are equal.
            if (dev == null)
            {
                return false;
            }
            else if (dev.IcMemory == null)
            {
                if (this.IcMemory == null)
                    return true;
                else return false;
            }
            else if(this.Features != null && this.Features.WriteRequireCompare(dev.Features))
            {
                return false;
            }
            else return dev.IcMemory.Equals(this.IcMemory);
        }

        /// <summary>
        /// A virtual device without features prints "[U:Virtual device B:- S:-]".
        /// </summary>
        public override string ToString()
        {
            return "[U:"+Uuid + " B:" + Batch +" S:"+ Serial+"]";
        }

    }
}
