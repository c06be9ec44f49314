/*
 * Abstract per-device feature model bound to one Device and its memory. The constructor builds the
 * auth, traceability and summary modules, then refreshes every module whose required registers are
 * already in memory. Subclasses define which register addresses each feature reads and writes,
 * where the CRC lives and how backup works. The base class uses those lists to decide
 * initialization, gather read addresses, and compare or copy write-require flags between devices.
 */
using mset.NSDevice.NSAuth;
using mset.NSDevice.NSFeatureSummary;
using mset.NSDevice.NSMemory;
using mset.NSEventAggregator;
using mset.NSFeatures;
using mset.NSFeatures.NSTraceability;
using mset.NSViewModelBase;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mset.NSDevice
{
    public abstract class DeviceFeatures : ViewModelBase
    {
        public Device Device { get; set; }

        public FeatureViewModelManager Features { get; set; } = new FeatureViewModelManager();

        protected IEventAggregator Ea  = null;
        protected Memory memory = null;

        public DeviceFeatures(Device device)
        {
            // Takes the shared aggregator singleton rather than the device's own Ea.
            Ea = MyEa.Instance;

            Device = device;
            // Captures the device's memory reference at construction time.
            memory = device.IcMemory;
            Features.Model = this;
            AuthModule = new Auth(this);
            TraceabilityModule = new Traceability(this);
            FeatureSummaryModule = new FeatureSummary(this);

            // Runs inside the base constructor, so abstract members called from it run in the
            // subclass before the subclass constructor body has executed.
            UpdateFromModel();
        }

        /// <summary>
        /// The summary module is always refreshed. Every other module is refreshed only once all of
        /// its required registers are present.
        /// </summary>
        public void UpdateFromModel()
        {
            if (IsFeatureInitialize(AuthModule))
            {
                AuthModule.UpdateFromModel();
            }
            if (IsFeatureInitialize(TraceabilityModule))
            {
                TraceabilityModule.UpdateFromModel();
            }
            FeatureSummaryModule.UpdateFromModel();

            foreach (FeatureBase f in Features.GetFeatures())
            {
                if (IsFeatureInitialize(f))
                {
                    f.UpdateFromModel();
                }
            }
        }

        public string ClassName { get { return GetType().Name; } }

        public string ClassNameWithoutVersion
        {
            get
            {
                return ClassName.Substring(0, ClassName.LastIndexOf("V"));
            }

        }

        /// <summary>
        /// Reads the version the same way as DeviceBase.GetVersion, taking the digits after the
        /// last 'V' of the class name.
        /// </summary>
        private int GetVersion()
        {
            var className = this.ClassName;
            var idx = className.LastIndexOf("V");

            var verNumString = new string(className.Substring(idx + 1).TakeWhile(char.IsDigit).ToArray());
            int num;
            if (int.TryParse(verNumString, out num))
            {
                return num;
            }
            else return 0;
        }

        /// <summary>
        /// Lists traceability addresses first, then auth, then each feature. Lists are appended
        /// without removing duplicates, so an address shared by two features appears twice.
        /// </summary>
        public List<int> GetAllRequireDataAdresses()
        {
            var lst = new List<int>();

            lst.AddRange(GetReadRequiredFeatureDataAdresses(TraceabilityModule));
            lst.AddRange(GetReadRequiredFeatureDataAdresses(AuthModule));

            foreach (FeatureBase f in Features)
            {
                lst.AddRange(GetReadRequiredFeatureDataAdresses(f));
            }
            return lst;
        }

        /// <summary>
        /// "Auth" is special-cased. Otherwise the first feature with that class name is returned,
        /// or null if none matches.
        /// </summary>
        public FeatureBase GetFeature(string featureClassName)
        {
            //authModule
            if (featureClassName.Equals("Auth"))
            {
                return AuthModule;
            }
            else
            {
                foreach (var f in Features.GetFeatures())
                {
                    if (f.ClassName.Equals(featureClassName))
                    {
                        return f;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Feature is initialsed after reading first required register. 
        /// It is initialized, when all required registers are already read.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public bool IsFeatureInitialize(FeatureBase feature)
        {
            var readRequiredAddresses = GetReadRequiredFeatureDataAdresses(feature);

            var isInited = true;
            foreach (int adress in readRequiredAddresses)
            {
                bool isPresentAdr = false;
                // Looks through the device's current IcMemory rather than the memory captured in
                // the constructor.
                foreach (var register in Device.IcMemory.GetMemory())
                {
                    if (adress == register.Key)
                    {
                        isPresentAdr = true;
                        break;
                    }
                }
                if (!isPresentAdr)
                {
                    isInited = false;
                    break;
                }
            }
            return isInited;
        }

        /// <summary>
        /// Checks for a substring of the interface's full name, including its namespace. For
        /// example, "Auth" matches any interface whose full name contains "IAuth".
        /// </summary>
        public virtual bool HasFeature(string featureClassName)
        {
            // is there interface called I+delimeter?
            foreach (var i in GetType().GetInterfaces())
            {
                if (i.ToString().Contains("I" + featureClassName))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual bool HasFeature(FeatureBase f)
        {
            return HasFeature(f.ClassName);
        }


        internal void Copy(DeviceFeatures sourceDeviceFeatures)
        {
        }

        #region "CRC"
        /// <summary>
        /// Check, if CRC is valid
        /// </summary>
        /// <returns></returns>
        public abstract bool CRCValid();
        public abstract bool CRCValid(byte[] data, bool backup);

        public abstract void UpdateCrc();

        public abstract Block GetCrcBlock();

        public abstract byte[] GetDataForCrc();

        public abstract byte[] GetBackupDataForCrc();

        protected abstract byte GetCrc(out bool valid, bool backup);

        /// <summary>
        /// Get block address and byte position in block, where CRC is stored.
        /// </summary>
        /// <param name="blockAddress"></param>
        /// <param name="bytePosition"></param>
        /// <returns></returns>
        public abstract void GetCRCLocalization(out int blockAddres, out int bytePosition);

        #endregion

        #region BackupApi

        public abstract bool HasBackup();

        public abstract List<int> GetCrcRequiredDataAdresses();

        public abstract List<int> GetBackupDataAdresses();

        public abstract bool RestoreFromBackup();

        #endregion

        /// <summary>
        /// Find out which register is required for reading feature data.
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public abstract List<int> GetReadRequiredFeatureDataAdresses(FeatureBase feature);

        public abstract List<int> GetWriteRequiredFeatureDataAdresses(FeatureBase feature);

        public abstract bool IsFeatureProtectable(FeatureBase feature);

        /// <summary>
        /// Expand this to more specific parent for each device type.
        /// </summary>
        public abstract void FillVirtualDevice();

        #region Modules

        public Auth AuthModule { get; set; }
        public Traceability TraceabilityModule { get; set; }

        public FeatureSummary FeatureSummaryModule { get; set; }

        #endregion Modules

        /// <summary>
        /// Casts itself to IAuth, so the concrete subclass must implement it. A lock level of 0
        /// marks a feature unlocked, and any other level marks it locked.
        /// </summary>
        internal void UpdateUnLock()
        {
            foreach (FeatureBase f in Features)
            {
                if (((IAuth)this).GetFeatureLockLevel(f.ClassName) == 0)
                {
                    f.IsUnlock = true;
                }
                else
                {
                    f.IsUnlock = false;
                }
            }
        }

        /// <summary>
        /// Returns true when the flags differ and false when they match or when devF is null. Only
        /// this side's features are walked, so a feature that exists only in devF is never
        /// compared.
        /// </summary>
        public bool WriteRequireCompare(DeviceFeatures devF)
        {
            if (devF == null)
            {
                return false;
            }
            if (this.AuthModule.WriteRequire != devF.AuthModule.WriteRequire)
            {
                return true;
            }
            foreach (var thisF in this.Features.GetFeatures())
            {
                var fromF = devF.GetFeature(thisF.ClassName);
                if (fromF != null)
                {
                    if (thisF.WriteRequire != fromF.WriteRequire)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of WriteRequireCompare. Afterwards, that comparison against the same source
        /// returns false for every feature both sides have.
        /// </summary>
        public void CopyWriteRequire(DeviceFeatures devFSource)
        {
            if (devFSource == null)
            {
                return;
            }

            if (this.AuthModule.WriteRequire != devFSource.AuthModule.WriteRequire)
            {
                this.AuthModule.WriteRequire = devFSource.AuthModule.WriteRequire;
            }

            foreach (var thisF in this.Features.GetFeatures())
            {
                var fromF = devFSource.GetFeature(thisF.ClassName);
                if (fromF != null)
                {
                    thisF.WriteRequire = fromF.WriteRequire;
                }
            }
        }
        
    }
}
