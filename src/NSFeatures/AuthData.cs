/*
 * Holds the lock settings of one feature for display: three "protected" levels and three "enabled"
 * flags, and each change raises a property-change notice. Turning on protection for a level
 * switches off the protection and the enabled flag of every higher-numbered level. After each
 * change to a protected level, one lock number for the owning feature goes to the Listener, and
 * then NotifyChangeDelegate is called.
 */
namespace mset.NSFeatures
{
    using mset.NSDevice;
    using mset.NSDevice.NSAuth;
    using mset.NSViewModelBase;

    public class AuthData : ViewModelBase
    {
        /// <summary>
        /// The owning feature; its ClassName names the lock target that is sent to the listener.
        /// </summary>
        private FeatureBase feature;
        public delegate void AuthDataNotify(string whatNotify);
        /// <summary>
        /// Called with an empty string after every lock update, whether or not a Listener is set.
        /// </summary>
        public AuthDataNotify NotifyChangeDelegate = null;
        bool isKeyLevel1Enabled = false;
        bool isKeyLevel2Enabled = false;
        bool isKeyLevel3Enabled = false;
        /// <summary>
        /// All three levels start as protected, but the listener is not told of this until a
        /// protected-level setter runs.
        /// </summary>
        bool isProtectedKeyLevel1 = true;
        bool isProtectedKeyLevel2 = true;
        bool isProtectedKeyLevel3 = true;

        public AuthData(FeatureBase model)
        {
            feature = model;
        }

        /// <summary>
        /// Must also implement IAuth, because UpdateListener casts it to that interface; otherwise
        /// the cast throws InvalidCastException.
        /// </summary>
        public DeviceFeatures Listener { get; set; }

        public bool IsKeyLevel1Enabled
        {
            get { return isKeyLevel1Enabled; }
            set
            {
                isKeyLevel1Enabled = value;
                NotifyPropertyChanged("IsKeyLevel1Enabled");
            }
        }

        public bool IsKeyLevel2Enabled
        {
            get { return isKeyLevel2Enabled; }
            set
            {
                isKeyLevel2Enabled = value;
                NotifyPropertyChanged("IsKeyLevel2Enabled");
            }
        }

        public bool IsKeyLevel3Enabled
        {
            get { return isKeyLevel3Enabled; }
            set
            {
                isKeyLevel3Enabled = value;
                NotifyPropertyChanged("IsKeyLevel3Enabled");
            }
        }

        public bool IsProtectedKeyLevel1
        {
            get { return isProtectedKeyLevel1; }
            set
            {
                isProtectedKeyLevel1 = value;
                // The nested setters below each run UpdateListener as well, so one change can
                // reach the listener several times; the last call comes after this flag's notice
                // and carries the final state.
                if (isProtectedKeyLevel1)
                {
                    IsProtectedKeyLevel2 = false;
                    IsKeyLevel2Enabled = false;

                    IsProtectedKeyLevel3 = false;
                    IsKeyLevel3Enabled = false;

                }

                NotifyPropertyChanged("IsProtectedKeyLevel1");
                UpdateListener();
            }
        }

        public bool IsProtectedKeyLevel2
        {
            get { return isProtectedKeyLevel2; }
            set
            {
                isProtectedKeyLevel2 = value;
                if (isProtectedKeyLevel2)
                {
                    IsProtectedKeyLevel3 = false;
                    IsKeyLevel3Enabled = false;
                }

                NotifyPropertyChanged("IsProtectedKeyLevel2");
                UpdateListener();
            }
        }

        public bool IsProtectedKeyLevel3
        {
            get { return isProtectedKeyLevel3; }
            set
            {
                isProtectedKeyLevel3 = value;
                NotifyPropertyChanged("IsProtectedKeyLevel3");
                UpdateListener();
            }
        }

        private void UpdateListener()
        {
            if (Listener != null)
            {
                // The lowest protected level wins. For example, with level 1 off and levels 2 and
                // 3 on, the code sends 2; with no level on, it sends 0.
                if (isProtectedKeyLevel1)
                {
                    ((IAuth)Listener).SetFeatureLockLevel(feature.ClassName, 1);
                }
                else if (isProtectedKeyLevel2)
                {
                    ((IAuth)Listener).SetFeatureLockLevel(feature.ClassName, 2);
                }
                else if (isProtectedKeyLevel3)
                {
                    ((IAuth)Listener).SetFeatureLockLevel(feature.ClassName, 3);
                }
                else
                {
                    ((IAuth)Listener).SetFeatureLockLevel(feature.ClassName, 0);
                }
            }

            if (NotifyChangeDelegate != null)
            {
                NotifyChangeDelegate("");
            }
        }
    }
}
