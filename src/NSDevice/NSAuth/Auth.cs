/*
 * Presents and edits up to three authorization key levels of a device, and the level at which each
 * device feature is locked, as bindable properties that raise NotifyPropertyChanged.
 * UpdateFromModel has to run before most members, because it builds the per-level SetKeyLevel
 * helpers (keys) sized by the model's level count, reloads their bytes, checks each stored key
 * against the key container to set the IsLevelNUnlock flags, and hooks every feature's
 * authorization data back to this object. Typed keys flow from the KeyLevelN setters through
 * TestKeyLevel into SetKeyLevel, which validates the text and writes the derived key bytes into
 * the model, while feature lock levels are raised or cleared to match. Refresh then recomputes
 * every feature's protection and unlock state and notifies the view. ImportFromXml and ExportToXml
 * carry the same keys, locks and save flag through XML.
 */
using System;
using mset.NSFeatures;
using System.Collections.ObjectModel;
using mset.NSKeysContainer.Model;
using System.Xml.Linq;
using System.Windows.Media;

namespace mset.NSDevice.NSAuth
{
    /// <summary>
    /// Every key and lock-level access goes through casts of Model or the source to IAuth, so those
    /// objects are expected to implement that interface.
    /// </summary>
    public class Auth : FeatureBase
    {
        /// <summary>
        /// Shown in place of a stored key whenever its level is not being edited, and printed to
        /// the console in place of the key text.
        /// </summary>
        public const string asterixPassword = "********";
        /// <summary>
        /// Separates the decimal byte values in the p1 to p3 value attributes read by
        /// ImportFromXml; ExportToXml writes the same character as a literal.
        /// </summary>
        private const char splitConfigDataSign = ';';

        /// <summary>
        /// True while the matching key box has focus: the KeyLevelN setters pass text to the helper
        /// only in this mode, and the level 2 and 3 getters then show the typed text instead of the
        /// mask.
        /// </summary>
        private bool keyLevel1EditorMode = false;           
        private bool keyLevel2EditorMode = false;            
        private bool keyLevel3EditorMode = false;
        
        /// <summary>
        /// One helper per key level, at index level minus one; null until the first UpdateFromModel
        /// call, which fixes its length from then on.
        /// </summary>
        private SetKeyLevel[] keys = null;
        /// <summary>
        /// Number of key levels the model reports; the IsKeyLevelN checks compare against it so
        /// that guarded code never indexes past the end of keys.
        /// </summary>
        private int keysCount = 0;

        /// <summary>
        /// Rebuilt from Model.Features on each UpdateFromModel so the view can bind to the list.
        /// </summary>
        private ObservableCollection<FeatureBase> features = new ObservableCollection<FeatureBase>();

        /// <summary>
        /// Written by UpdateFromModel: true when no key is stored at that level, otherwise the
        /// result of the key container's hardware key check.
        /// </summary>
        public bool IsLevel1Unlock { get; set; } = false;        
        public bool IsLevel2Unlock { get; set; } = false;
        public bool IsLevel3Unlock { get; set; } = false;

        /// <summary>
        /// Colors assigned to a level's validation message after TestKeyLevel passes or fails.
        /// </summary>
        readonly Brush ValidationOkColor = Brushes.Green;
        readonly Brush ValidationNoOkColor = Brushes.Red;

        private Brush validationMessageColorKeyLevel1 = Brushes.Green;        
        private Brush validationMessageColorKeyLevel2 = Brushes.Green;
        private Brush validationMessageColorKeyLevel3 = Brushes.Green;        

        /// <summary>
        /// keys stays null here, so UpdateFromModel has to run before the key, presence or
        /// viewer-text properties are read.
        /// </summary>
        public Auth(DeviceFeatures model)
        {
            Name = Properties.Resources.FeatureFAPShortName;
            IsCopyable = true;                      // moze byc skopiowana
            IsProtectable = true;                   // moze byc chroniona
            Model = model;
        }        

        /// <summary>
        /// Raised again by Refresh and FeaturesLockChanged, because the text depends on the model's
        /// stored key.
        /// </summary>
        public string KeyLevel1ViewerText
        {
            get { return KeyLevelXViewerText(1); }
        }

        public string KeyLevel2ViewerText
        {
            get {  return KeyLevelXViewerText(2); }
        }

        public string KeyLevel3ViewerText
        {
            get { return KeyLevelXViewerText(3);  }            
        }

        /// <summary>
        /// Builds a read-only status line for one level; a level above the key array length gives
        /// an empty string. The lock or unlock word is appended only when the app state value
        /// "development" is true. For example, level 2 with a stored key that passes the hardware
        /// check reads Level, 2, KeyIsSet and Unlock.
        /// </summary>
        private string KeyLevelXViewerText(int level)
        {
            string text = "";

            if (level > keys.Length)
            {
                return text;
            }

            if(keys[level-1].IsKeyPresent())
            {
                string lockUnlockText = Properties.Resources.Lock;

                if (keys[level-1].IsUnlock())
                {
                    lockUnlockText = Properties.Resources.Unlock;
                }

                if(AppState.GetValue<bool>("development"))
                    text = Properties.Resources.Level + " " + level + " " + Properties.Resources.KeyIsSet + " " + lockUnlockText;
                else
                    text = Properties.Resources.Level + " " + level + " " + Properties.Resources.KeyIsSet;

            }
            else
            {                
                    text = Properties.Resources.Level + " " + level + " " + Properties.Resources.KeyIsNotSet;
            }

            return text;
        }

        /// <summary>
        /// Collects the names of features whose lock level is above zero, each followed by ", ",
        /// and cuts off the last two characters. Features A and B give "A, B" after the plural
        /// heading, a single feature uses the singular heading, and none gives NoFeatureProtected.
        /// </summary>
        public string ProtectedFeaturesText
        {
            get
            {
                string allNames = "";

                int count = 0;

                foreach (FeatureBase f in Model.Features)
                {
                    string className = f.ClassName;

                    int level = (Model as IAuth).GetFeatureLockLevel(className);

                    if (level > 0)
                    {
                        allNames = allNames + f.Name + ", ";
                        count++;
                    }
                }

                if (allNames.Length > 2)
                {                    
                    if (count > 1)
                    {
                        return Properties.Resources.ProtectedFeatures + ": " + allNames.Substring(0, allNames.Length - 2);
                    }
                    else
                    {
                        return Properties.Resources.ProtectedFeature + ": " + allNames.Substring(0, allNames.Length - 2);
                    }
                }
                else
                {
                    return Properties.Resources.NoFeatureProtected;
                }
            }
        }

        /// <summary>
        /// True when the model has at least one key level; the level 2 and 3 checks use counts
        /// above 1 and above 2.
        /// </summary>
        public bool IsKeyLevel1
        {
            get { return keysCount > 0;  }            
        }

        public bool IsKeyLevel2
        {
            get { return keysCount > 1; }           
        }

        public bool IsKeyLevel3
        {
            get { return keysCount > 2; }            
        }       
        
        /// <summary>
        /// Each editor-mode setter raises its own notification so the view can switch between the
        /// masked and the editable display.
        /// </summary>
        public bool KeyLevel1EditorMode
        {
            get { return keyLevel1EditorMode; }
            set 
            { 
                keyLevel1EditorMode = value;
                NotifyPropertyChanged("KeyLevel1EditorMode");
            }
        }

        public bool KeyLevel2EditorMode
        {
            get { return keyLevel2EditorMode; }
            set 
            { 
                keyLevel2EditorMode = value;
                NotifyPropertyChanged("KeyLevel2EditorMode");
            }
        }

        public bool KeyLevel3EditorMode
        {
            get { return keyLevel3EditorMode; }
            set 
            { 
                keyLevel3EditorMode = value;
                NotifyPropertyChanged("KeyLevel3EditorMode");
            }
        }

        /// <summary>
        /// Called when focus enters the level 1 box; it only switches to editor mode, while levels
        /// 2 and 3 also validate at once.
        /// </summary>
        internal void KeyLevel1EditorGotFocus()
        {
            KeyLevel1EditorMode = true;
        }

        /// <summary>
        /// Leaving the box writes back the bytes saved at the last Backup, so partial text typed
        /// for level 1 leaves no key in the model. A valid key has already been backed up by
        /// SetKey, so it stays.
        /// </summary>
        internal void KeyLevel1EditorLostFocus()
        {
            keys[0].Restore();

            KeyLevel1EditorMode = false;
        }

        /// <summary>
        /// Running TestKeyLevel on entry shows the validation message for the text the helper
        /// currently holds.
        /// </summary>
        internal void KeyLevel2EditorGotFocus()
        {
            KeyLevel2EditorMode = true;

            TestKeyLevel(2);
        }

        /// <summary>
        /// Clearing goes through the KeyLevel2 setter, which acts only in editor mode, so it has to
        /// happen before editor mode is switched off. An empty text then passes the test and
        /// removes the level 2 feature locks.
        /// </summary>
        internal void KeyLevel2EditorLostFocus()
        {
            if (!TestKeyLevel(2))
            {
                KeyLevel2 = "";
            }

            KeyLevel2EditorMode = false;
        }

        internal void KeyLevel3EditorGotFocus()
        {
            KeyLevel3EditorMode = true;

            TestKeyLevel(3);
        }

        /// <summary>
        /// Same flow as level 2, applied to the third key.
        /// </summary>
        internal void KeyLevel3EditorLostFocus()
        {
            if (!TestKeyLevel(3))
            {
                KeyLevel3 = "";
            }

            KeyLevel3EditorMode = false;
        }         

        /// <summary>
        /// Copies the three keys from the source. For each feature of this model that the source
        /// also has by class name, it copies the lock level; features missing in the source keep
        /// their current level.
        /// </summary>
        public override void Copy(DeviceFeatures source)
        {                           
                (Model as IAuth).SetAuthKey(1, (source as IAuth).GetAuthKey(1));
                (Model as IAuth).SetAuthKey(2, (source as IAuth).GetAuthKey(2));
                (Model as IAuth).SetAuthKey(3, (source as IAuth).GetAuthKey(3));

                foreach (FeatureBase f in Model.Features)                
                {
                    FeatureBase fS = source.GetFeature(f.ClassName);

                    if(fS != null)
                    {
                        int level = (source as IAuth).GetFeatureLockLevel(fS.ClassName);
                        (Model as IAuth).SetFeatureLockLevel(f.ClassName, level);
                    }                   
                }                          
        }      

        /// <summary>
        /// Level 1 can be edited when no key is stored yet or when the stored key passed the
        /// hardware check in UpdateFromModel.
        /// </summary>
        public bool KeyLevel1Enabled
        {
            get {
                    if (!IsKeyLevel1Present)
                    {
                        return true;
                    }
                    else if (IsLevel1Unlock)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
        }

        /// <summary>
        /// Requires a stored level 1 key. It then looks for any feature that is unlocked (level 0)
        /// or locked at level 2 or higher; if none is found, which includes a model with no
        /// features, the level is disabled. Otherwise it follows the level 1 rule: enabled when no
        /// key is stored or when the stored key is unlocked.
        /// </summary>
        public bool KeyLevel2Enabled
        {
            get
            {
                if (!IsKeyLevel1Present)
                {
                    return false;
                }

                bool detectedLockLevel2OrHigher = false;

                foreach(FeatureBase f in Model.Features)
                {
                    int level = (Model as IAuth).GetFeatureLockLevel(f.ClassName);
                    if(level == 0 || level >= 2)
                    {
                        detectedLockLevel2OrHigher = true;
                        break;
                    }
                }

                if (!detectedLockLevel2OrHigher)
                {
                    byte[] key = new byte[2];
                    (Model as IAuth).SetAuthKey(2, key);
                    return false;
                }             

                else if (!IsKeyLevel2Present)
                {
                    return true;
                }
                else if (IsLevel2Unlock)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same pattern as level 2, but requires stored keys at both lower levels and looks for a
        /// feature that is unlocked or locked at level 3 or higher.
        /// </summary>
        public bool KeyLevel3Enabled
        {
            get {         
                if (!IsKeyLevel1Present || !IsKeyLevel2Present)
                {
                    return false;
                }

                bool detectedLockLevel3OrHigher = false;

                foreach (FeatureBase f in Model.Features)
                {
                    int level = (Model as IAuth).GetFeatureLockLevel(f.ClassName);
                    if (level == 0 || level >= 3)
                    {
                        detectedLockLevel3OrHigher = true;
                        break;
                    }
                }

                if (!detectedLockLevel3OrHigher)
                {
                    byte[] key = new byte[2];
                    (Model as IAuth).SetAuthKey(3, key);
                    return false;
                }

                else if (!IsKeyLevel3Present)
                {
                    return true;
                }
                else if (IsLevel3Unlock)
                {
                    return true;
                }
                else
                { 
                  return false;
                }                                        
            }
        }

        /// <summary>
        /// Reloads all state from the model in a fixed order: helpers, key texts, validation,
        /// unlock flags, then the feature list. Refresh runs last so the features see the new
        /// unlock flags.
        /// </summary>
        public override void UpdateFromModel()
        {
            // Helpers are created on the first call only, numbered from level 1; later calls reuse
            // them with their backups.
            if(keys == null)
            {
                keysCount = (Model as IAuth).GetAuthLevelsCount();

                keys = new SetKeyLevel[keysCount];

                for (int i = 0; i < keysCount; i++)
                {
                    SetKeyLevel key = new SetKeyLevel(i + 1);
                    key.Model = Model;
                    keys[i] = key;
                }
            }

            // Each helper re-reads its bytes from the model before anything below reads them.
            foreach(SetKeyLevel k in keys)
            {
                k.UpdateFromModel();
            }            
            
            // Outside editor mode these setters pass nothing to the helpers and only trigger
            // Refresh; GetKey returns an empty string for levels the device lacks.
            KeyLevel1 = GetKey(1);
            KeyLevel2 = GetKey(2);
            KeyLevel3 = GetKey(3);

            // Messages are cleared, then recreated only for a level being edited by re-running its
            // test against the helper's text.
            ValidationMessageKeyLevel1 = "";
            ValidationMessageKeyLevel2 = "";
            ValidationMessageKeyLevel3 = "";

            if (KeyLevel1EditorMode)
            {
                TestKeyLevel(1);
            }
            if(KeyLevel2EditorMode)
            {
                TestKeyLevel(2);
            }
            if(KeyLevel3EditorMode)
            {
                TestKeyLevel(3);
            }


            // A level with no stored key counts as unlocked, so it does not block features
            // protected at higher levels; a stored key is unlocked only if the key container
            // accepts its bytes.
            IsLevel1Unlock = true;
            IsLevel2Unlock = true;
            IsLevel3Unlock = true;

            if (IsKeyLevel1Present)
            {
                string serialNumber;
                IsLevel1Unlock = KeyContainer.Instance.CheckHardwareKey(keys[0].KeyBytes, out serialNumber);
            }

            if (IsKeyLevel2Present)
            {
                string serialNumber;
                IsLevel2Unlock = KeyContainer.Instance.CheckHardwareKey(keys[1].KeyBytes, out serialNumber);
            }

            if (IsKeyLevel3Present)
            {
                string serialNumber;
                IsLevel3Unlock = KeyContainer.Instance.CheckHardwareKey(keys[2].KeyBytes, out serialNumber);
            }


            // Each feature reports lock changes to the model and calls FeaturesLockChanged, which
            // updates the derived properties of this object.
            features.Clear();

            foreach (FeatureBase f in Model.Features)
            {
                    f.AuthorizationData.Listener = Model;
                    f.AuthorizationData.NotifyChangeDelegate = FeaturesLockChanged;
                    features.Add(f);
            }

            Refresh();
        }

        /// <summary>
        /// The argument is not used; any lock change raises the keys, enabled states, status texts
        /// and the protected list.
        /// </summary>
        private void FeaturesLockChanged(string what)
        {
            NotifyPropertyChanged("KeyLevel1");
            NotifyPropertyChanged("KeyLevel2");
            NotifyPropertyChanged("KeyLevel3");

            NotifyPropertyChanged("KeyLevel1Enabled");
            NotifyPropertyChanged("KeyLevel2Enabled");
            NotifyPropertyChanged("KeyLevel3Enabled");

            NotifyPropertyChanged("KeyLevel1ViewerText");
            NotifyPropertyChanged("KeyLevel2ViewerText");
            NotifyPropertyChanged("KeyLevel3ViewerText");
            NotifyPropertyChanged("ProtectedFeaturesText");
        }

        /// <summary>
        /// Pushes per-level availability and protection flags into every feature and decides
        /// IsUnlock. A feature locked at level n is unlocked only when levels 1 to n are all
        /// unlocked; for example, level 2 needs IsLevel1Unlock and IsLevel2Unlock. Lock level 0, or
        /// any value outside 1 to 3, leaves the feature unprotected and unlocked.
        /// </summary>
        private void UpdateFeaturesAuthorizationData()
        {
            foreach (FeatureBase f in Model.Features)
            {
                f.AuthorizationData.IsKeyLevel1Enabled = IsKeyLevel1Present && IsLevel1Unlock;
                f.AuthorizationData.IsKeyLevel2Enabled = IsKeyLevel2Present && IsLevel2Unlock;
                f.AuthorizationData.IsKeyLevel3Enabled = IsKeyLevel3Present && IsLevel3Unlock;

                // Starts locked; each case below opens the feature only when its conditions hold.
                f.IsUnlock = false;

                switch ((Model as IAuth).GetFeatureLockLevel(f.ClassName))
                {
                    case 1:
                        f.AuthorizationData.IsProtectedKeyLevel1 = true;
                        f.AuthorizationData.IsProtectedKeyLevel2 = false;
                        f.AuthorizationData.IsProtectedKeyLevel3 = false;
                        if (IsLevel1Unlock)
                        {
                            f.IsUnlock = true;
                        }
                        break;
                    case 2:
                        f.AuthorizationData.IsProtectedKeyLevel1 = false;
                        f.AuthorizationData.IsProtectedKeyLevel2 = true;
                        f.AuthorizationData.IsProtectedKeyLevel3 = false;
                        if (IsLevel1Unlock && IsLevel2Unlock)
                        {
                            f.IsUnlock = true;
                        }
                        break;
                    case 3:
                        f.AuthorizationData.IsProtectedKeyLevel1 = false;
                        f.AuthorizationData.IsProtectedKeyLevel2 = false;
                        f.AuthorizationData.IsProtectedKeyLevel3 = true;
                        if (IsLevel1Unlock && IsLevel2Unlock && IsLevel3Unlock)
                        {
                            f.IsUnlock = true;
                        }

                        break;
                    default:
                        f.AuthorizationData.IsProtectedKeyLevel1 = false;
                        f.AuthorizationData.IsProtectedKeyLevel2 = false;
                        f.AuthorizationData.IsProtectedKeyLevel3 = false;
                        f.IsUnlock = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The private setter raises its notification; Refresh also raises "Features" after
        /// recomputing authorization data.
        /// </summary>
        public ObservableCollection<FeatureBase> Features
        {
            get { return features; }
            private set
            {
                features = value;
                NotifyPropertyChanged("Features");
            }
        }       
        

        /// <summary>
        /// Validates the helper's current text for one level and sets that level's message and
        /// color. A passing empty text removes the locks at this level, a passing non-empty text
        /// assigns this level to every feature, and a failing text removes this level's locks.
        /// Returns whether the text passed; the level must be from 1 to the key count, or indexing
        /// keys throws.
        /// </summary>
        public bool TestKeyLevel(int level)
        {
            bool keyIsProper = true;

            int index = level - 1;

            string message = "";
            
            // TestKey also writes the derived key bytes into the model when the text is a complete
            // valid key.
            if (keys[index].TestKey(GetKey(level), out message))
            {
                SetValidationMessageColor(level, ValidationOkColor);                
                SetValidationMessage(level, message);
                
                if(  string.IsNullOrEmpty(keys[index].KeyString))
                {
                    RemoveFeaturesLockForLevel(level);
                }
                else
                {
                    SetFeaturesLockForLevel(level);
                }
            }
            else
            {
                keyIsProper = false;

                SetValidationMessageColor(level, ValidationNoOkColor);
                SetValidationMessage(level, message);
                RemoveFeaturesLockForLevel(level);
            }

            // Refresh runs on both outcomes so the features and the view reflect the changed
            // locks.
            Refresh();

            return keyIsProper;
        }

        /// <summary>
        /// Returns an empty string for a level above the helper count, so callers may ask for all
        /// three levels on devices with fewer.
        /// </summary>
        private string GetKey(int level)
        {
            if (level > keys.Length)
                return "";

            return keys[level-1].KeyString;
        }

        /// <summary>
        /// Levels other than 1 to 3 are ignored.
        /// </summary>
        private void SetValidationMessage(int level, string message)
        {
            switch (level)
            {
                case 1:
                    ValidationMessageKeyLevel1 = message;
                    break;
                case 2:
                    ValidationMessageKeyLevel2 = message;
                    break;
                case 3:
                    ValidationMessageKeyLevel3 = message;
                    break;
            }
        }

        /// <summary>
        /// Plain auto-properties; the view learns of changes through the notifications raised in
        /// Refresh.
        /// </summary>
        public string ValidationMessageKeyLevel1
        {
            get; set;
        }

        public string ValidationMessageKeyLevel2
        {
            get; set;
        }

        public string ValidationMessageKeyLevel3            
        {
            get; set;            
        }

        /// <summary>
        /// As with the messages, only levels 1 to 3 are handled.
        /// </summary>
        private void SetValidationMessageColor(int level, Brush color)
        {
            switch (level)
            {
                case 1:
                    ValidationMessageColorKeyLevel1 = color;
                    break;
                case 2:
                    ValidationMessageColorKeyLevel2 = color;
                    break;
                case 3:
                    ValidationMessageColorKeyLevel3 = color;
                    break;
            }
        }

        public Brush ValidationMessageColorKeyLevel1           
        {
            get { return validationMessageColorKeyLevel1; }
            set
            {
                validationMessageColorKeyLevel1 = value;
                NotifyPropertyChanged("ValidationMessageColorKeyLevel1");
            }
        }

        public Brush ValidationMessageColorKeyLevel2           
        {
            get { return validationMessageColorKeyLevel2; }
            set
            {
                validationMessageColorKeyLevel2 = value;
                NotifyPropertyChanged("ValidationMessageColorKeyLevel2");
            }
        }

        public Brush ValidationMessageColorKeyLevel3           
        {
            get { return validationMessageColorKeyLevel3; }
            set
            {
                validationMessageColorKeyLevel3 = value;
                NotifyPropertyChanged("ValidationMessageColorKeyLevel3");
            }
        }


       
        /// <summary>
        /// Checking IsKeyLevel1 first makes a device without this level read false instead of
        /// indexing past keys. A key counts as present when any stored byte is non-zero.
        /// </summary>
        public bool IsKeyLevel1Present
        {
            get
            {
                if (!IsKeyLevel1)
                {
                    return false;
                }                

                return keys[0].IsKeyPresent();
            }
        }

        public bool IsKeyLevel2Present
        {
            get
            {
                if (!IsKeyLevel2)
                {
                    return false;
                }                
                return keys[1].IsKeyPresent();
            }
        }

        public bool IsKeyLevel3Present
        {
            get
            {
                if (!IsKeyLevel3)
                {
                    return false;
                }                
                return keys[2].IsKeyPresent();
            }
        }

        /// <summary>
        /// Shows the helper's text when it has any; otherwise it shows the mask when a key is
        /// stored and the box is not being edited, and is empty in all other cases.
        /// </summary>
        public string KeyLevel1
        {
            get {
                if(!string.IsNullOrEmpty(keys[0].KeyString))
                {
                    return keys[0].KeyString;
                }
                else
                {
                    if(keys[0].IsKeyPresent() && !KeyLevel1EditorMode)
                    {
                        return asterixPassword;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            // A new value reaches the helper only in editor mode. TestKeyLevel validates it and,
            // when it is complete and valid, writes the key and updates the feature locks.
            set
            {
                if (KeyLevel1EditorMode)
                {
                    keys[0].KeyString = value;

                    TestKeyLevel(1);

                    System.Console.WriteLine("Key: " + asterixPassword);          
                }                
                Refresh();
            }
        }

        /// <summary>
        /// Empty on devices without a second level. While editing it shows the typed text,
        /// otherwise the mask if a key is stored.
        /// </summary>
        public string KeyLevel2
        {
            get
            {
                if (!IsKeyLevel2)
                {
                    return "";
                }

                if (KeyLevel2EditorMode)
                {
                    return keys[1].KeyString;
                }
                else
                {
                    if (IsKeyLevel2Present)
                    {
                        return asterixPassword;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            // After a passing test the key is written once more through SetKey. After a failing
            // test the last backed-up bytes are written back and the level 2 locks are cleared, so
            // the model keeps no partial key.
            set
            {
                if (KeyLevel2EditorMode)
                {
                    keys[1].KeyString = value;

                    System.Console.WriteLine("Key: " + asterixPassword);

                    if(TestKeyLevel(2))
                    {
                        keys[1].SetKey();                       
                    }
                    else
                    {
                        keys[1].Restore();
                        RemoveFeaturesLockForLevel(2);
                    }
                }

                Refresh();
            }
        }

        /// <summary>
        /// Same display rules as KeyLevel2, for the third helper.
        /// </summary>
        public string KeyLevel3
        {
            get
            {
                if (!IsKeyLevel3)
                {
                    return "";
                }

                if (KeyLevel3EditorMode)
                {
                    return keys[2].KeyString;
                }
                else
                {
                    if (IsKeyLevel3Present)
                    {
                        return asterixPassword;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            // Same write, restore and unlock flow as KeyLevel2, applied to level 3.
            set
            {               
                if (KeyLevel3EditorMode)
                {
                    keys[2].KeyString = value;

                    System.Console.WriteLine("Key: " + asterixPassword);

                    if(TestKeyLevel(3))
                    {
                        keys[2].SetKey();
                    }
                    else
                    {
                        keys[2].Restore();
                        RemoveFeaturesLockForLevel(3);
                    }
                }               

                Refresh();
            }
        }        

        /// <summary>
        /// Resets to 0 only the features locked at exactly this level; features at any other level
        /// keep theirs.
        /// </summary>
        private void RemoveFeaturesLockForLevel(int level)
        {
            foreach (FeatureBase f in Model.Features)
            {
                int ip = (Model as IAuth).GetFeatureLockLevel(f.ClassName);

                if (ip == level)
                {
                        (Model as IAuth).SetFeatureLockLevel(f.ClassName, 0);
                }
            }
        }

        /// <summary>
        /// Assigns this level to every feature of the model, replacing any level it had before.
        /// </summary>
        private void SetFeaturesLockForLevel(int level)
        {
            foreach (FeatureBase f in Model.Features)
            {
                (Model as IAuth).SetFeatureLockLevel(f.ClassName, level);
            }
        }


        /// <summary>
        /// Lists the stored key bytes in decimal, each followed by ", "; for example, bytes 3, 0,
        /// 17 give "3, 0, 17, ".
        /// </summary>
        public string DebugKeyLevel1
        {
            get
            {
                byte[] key = (Model as IAuth).GetAuthKey(1);
                string text = "";
                foreach (byte b in key) { text += b + ", "; }
                return text;
            }
        }

        public string DebugKeyLevel2
        {
            get
            {
                byte[] key = (Model as IAuth).GetAuthKey(2);
                string text = "";
                foreach (byte b in key) { text += b + ", "; }
                return text;
            }
        }

        public string DebugKeyLevel3
        {
            get
            {
                byte[] key = (Model as IAuth).GetAuthKey(3);
                string text = "";
                foreach (byte b in key) { text += b + ", "; }
                return text;
            }
        }

        /// <summary>
        /// Has to run after any key or lock change. It recomputes the features' authorization data
        /// first, then notifies only the properties of levels the device has, plus WriteRequire and
        /// the protected list.
        /// </summary>
        private void Refresh()
        {
            UpdateFeaturesAuthorizationData();
            NotifyPropertyChanged("Features");

            if(IsKeyLevel1)
            {
                NotifyPropertyChanged("IsKeyLevel1Present");
                NotifyPropertyChanged("KeyLevel1");
                NotifyPropertyChanged("ValidationMessageKeyLevel1");
                NotifyPropertyChanged("ValidationMessageColorKeyLevel1");
                NotifyPropertyChanged("DebugKeyLevel1");
                NotifyPropertyChanged("KeyLevel1ViewerText");
            }

            if(IsKeyLevel2)
            {
                NotifyPropertyChanged("IsKeyLevel2Present");
                NotifyPropertyChanged("KeyLevel2");
                NotifyPropertyChanged("ValidationMessageKeyLevel2");
                NotifyPropertyChanged("ValidationMessageColorKeyLevel2");
                NotifyPropertyChanged("DebugKeyLevel2");
                NotifyPropertyChanged("KeyLevel2ViewerText");
            }

            if(IsKeyLevel3)
            {
                NotifyPropertyChanged("IsKeyLevel3Present");
                NotifyPropertyChanged("KeyLevel3");
                NotifyPropertyChanged("ValidationMessageKeyLevel3");
                NotifyPropertyChanged("ValidationMessageColorKeyLevel3");
                NotifyPropertyChanged("DebugKeyLevel3");
                NotifyPropertyChanged("KeyLevel3ViewerText");
            }

            NotifyPropertyChanged("WriteRequire");
            NotifyPropertyChanged("ProtectedFeaturesText");
        }

        /// <summary>
        /// Matches child elements by their name attribute rather than their element name, which
        /// fits what ExportToXml writes. Elements with no name attribute or an unknown name are
        /// skipped.
        /// </summary>
        public override void ImportFromXml(XElement xml)
        {
            foreach (XElement key in xml.Elements())
            {
                XAttribute name = key.Attribute("name");

                if (name == null)
                {
                    continue;
                }

                string value = "";

                switch (name.Value)
                {
                    case "p1":
                        // A continue inside the switch moves on to the next element, so a key for
                        // a level the device lacks is ignored.
                        if (!IsKeyLevel1)
                            continue;
                        XAttribute keyLevel1Value = key.Attribute("value");
                        if (keyLevel1Value != null)
                        {
                            value = keyLevel1Value.Value;                            
                            // Splits the list into bytes; an entry that does not parse as a byte
                            // stays 0, so "12;x;300" becomes 12, 0, 0. The array length follows
                            // the number of entries, not the model's key length.
                            string[] keysStrings = value.Split(splitConfigDataSign);
                            byte[] keyBytes = new byte[keysStrings.Length];

                            for (int i = 0; i < keysStrings.Length; i++)
                            {
                                byte r;
                                if (byte.TryParse(keysStrings[i], out r))
                                {
                                    keyBytes[i] = r;
                                }
                            }

                            // Writes the bytes straight to the model and refreshes the helper's
                            // backup, without any text validation.
                            keys[0].SetKey(keyBytes);
                        }
                        break;
                    case "p2":
                        if (!IsKeyLevel2)
                            continue;
                        XAttribute keyLevel2Value = key.Attribute("value");
                        if (keyLevel2Value != null)
                        {
                            value = keyLevel2Value.Value;
                            string[] keysStrings = value.Split(splitConfigDataSign);
                            byte[] key2Bytes = new byte[keysStrings.Length];

                            for (int i = 0; i < keysStrings.Length; i++)
                            {
                                byte r;
                                if (byte.TryParse(keysStrings[i], out r))
                                {
                                    key2Bytes[i] = r;
                                }
                            }

                            keys[1].SetKey(key2Bytes);
                        }
                        break;
                    case "p3":
                        if (!IsKeyLevel3)
                            continue;
                        XAttribute keyLevel3Value = key.Attribute("value");

                        if (keyLevel3Value != null)
                        {
                            value = keyLevel3Value.Value;
                           
                            string[] keysStrings = value.Split(splitConfigDataSign);
                            byte[] key3Bytes = new byte[keysStrings.Length];

                            for (int i = 0; i < keysStrings.Length; i++)
                            {
                                byte r;
                                if (byte.TryParse(keysStrings[i], out r))
                                {
                                    key3Bytes[i] = r;
                                }
                            }

                            keys[2].SetKey(key3Bytes);
                        }
                        break;
                    // Each feature child needs a name the model knows and an integer level; a
                    // missing or bad part skips only that child.
                    case "p4":
                        foreach (XElement feature in key.Elements("feature"))
                        {
                            XAttribute featureName = feature.Attribute("name");
                            if (featureName == null)
                            {
                                continue;
                            }

                            FeatureBase f = Model.GetFeature(featureName.Value);
                            if (f == null)
                            {
                                continue;
                            }

                            XAttribute featureLevel = feature.Attribute("level");
                            if (featureLevel == null)
                            {
                                continue;
                            }

                            int level;
                            if (int.TryParse(featureLevel.Value, out level))
                            {
                                (Model as IAuth).SetFeatureLockLevel(f.ClassName, level);
                            }
                        }
                        break;
                    // A missing or non-boolean value leaves WriteRequire unchanged.
                    case "toSave":
                        XAttribute toSaveValue = key.Attribute("value");

                        bool w;
                        if (toSaveValue != null && bool.TryParse(toSaveValue.Value, out w))
                        {
                            WriteRequire = w;
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Builds an element named after ClassName that holds p entries. It writes p1 to p3 for
        /// each level the device has and the model reports present, p4 listing every feature locked
        /// above 0 only when such a feature exists, and toSave in every case.
        /// </summary>
        public override XElement ExportToXml()
        {
            XElement auth = new XElement(ClassName);

            string keyString = "";

            if (IsKeyLevel1 && (Model as IAuth).IsKeyLevelPresent(1))
            {
                byte[] key = (Model as IAuth).GetAuthKey(1);

                // Bytes are joined with ";" and the last separator is cut off; for example, 12, 0,
                // 7 become "12;0;7".
                foreach (byte k in key)
                {
                    keyString = keyString + k + ";";
                }

                keyString = keyString.Substring(0, keyString.Length - 1);

                XElement keyLevel1 = new XElement("p");
                keyLevel1.SetAttributeValue("name", "p1");
                keyLevel1.SetAttributeValue("value", keyString);

                auth.Add(keyLevel1);
            }

            if (IsKeyLevel2 && (Model as IAuth).IsKeyLevelPresent(2))
            {
                // The buffer is reset because it still holds the level 1 text.
                keyString = "";
                byte[] key2 = (Model as IAuth).GetAuthKey(2);

                foreach (byte k in key2)
                {
                    keyString = keyString + k + ";";
                }

                keyString = keyString.Substring(0, keyString.Length - 1);

                XElement keyLevel2 = new XElement("p");
                keyLevel2.SetAttributeValue("name", "p2");
                keyLevel2.SetAttributeValue("value", keyString);

                auth.Add(keyLevel2);
            }

            if (IsKeyLevel3 && (Model as IAuth).IsKeyLevelPresent(3))
            {
                keyString = "";
                byte[] key3 = (Model as IAuth).GetAuthKey(3);

                foreach (byte k in key3)
                {
                    keyString = keyString + k + ";";
                }

                keyString = keyString.Substring(0, keyString.Length - 1);

                XElement keyLevel3 = new XElement("p");
                keyLevel3.SetAttributeValue("name", "p3");
                keyLevel3.SetAttributeValue("value", keyString);

                auth.Add(keyLevel3);
            }

            XElement featuresLocks = new XElement("p");
            featuresLocks.SetAttributeValue("name", "p4");

            bool anyFeatureLocked = false;

            // Only features with a lock level above 0 are listed, each with its class name and
            // level, in the form that the p4 branch of ImportFromXml reads back.
            foreach (FeatureBase f in Model.Features)
            {
                string className = f.ClassName;

                int level = (Model as IAuth).GetFeatureLockLevel(className);

                if (level > 0)
                {
                    XElement feature = new XElement("feature");
                    anyFeatureLocked = true;
                    XAttribute featureName = new XAttribute("name", className);
                    XAttribute featureLevel = new XAttribute("level", level);
                    feature.Add(featureName);
                    feature.Add(featureLevel);
                    featuresLocks.Add(feature);
                }
            }

            // An empty p4 is left out; on import, its absence changes no lock levels.
            if (anyFeatureLocked)
            {
                auth.Add(featuresLocks);
            }
            

            // The save flag is always written, so an import restores WriteRequire.
            XElement toSave = new XElement("p");
            toSave.SetAttributeValue("name", "toSave");
            toSave.SetAttributeValue("value", WriteRequire);
            auth.Add(toSave);

            return auth;
        }
    }
}
