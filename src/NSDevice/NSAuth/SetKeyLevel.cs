/*
 * Holds one authorization level's key both as typed text and in the byte form kept in the model,
 * and reads and writes it through IAuth for its fixed level number. Setting Model sizes the byte
 * buffers, loads the current key and records a backup. TestKey validates text, and for a complete
 * valid key SetKey turns it into bytes through the key container and writes them to the model.
 * Each write through SetKey(byte[]) re-reads the backup from the model, so Restore puts back the
 * key last written or loaded.
 */
using System;
using System.Text.RegularExpressions;
using mset.NSKeysContainer.ViewModel;
using mset.NSKeysContainer.Model;

namespace mset.NSDevice.NSAuth
{
    class SetKeyLevel
    {
        /// <summary>
        /// The 1-based level passed to every IAuth call.
        /// </summary>
        private int level;
        public const string asterixPassword = "********";
        private DeviceFeatures _model;

        public SetKeyLevel(int level)
        {
            this.level = level;
        }

        public string KeyString { get; set; }

        public byte[] KeyBytes { get; set; }
        
        public byte[] BackupKeyBytes { get; set; }
             
        /// <summary>
        /// A freshly allocated array is all zeros, so KeyString starts empty here; the array is
        /// then replaced by the model's key and backed up. A null model skips the allocation, the
        /// load and the backup.
        /// </summary>
        public DeviceFeatures Model
        {
            get { return _model; }
            set
            {
                _model = value;

                if (_model != null)
                {
                    KeyBytes = new byte[(_model as IAuth).GetKeyLength()];
                    BackupKeyBytes = new byte[(_model as IAuth).GetKeyLength()];

                    if (IsEmpty(KeyBytes))
                    {
                        KeyString = "";
                    }
                    else
                    {
                        KeyString = asterixPassword;
                    }
                }

                UpdateFromModel();
                Backup();
            }
        }

        /// <summary>
        /// Replaces KeyBytes with what the model holds for this level; without a model nothing
        /// changes.
        /// </summary>
        public void UpdateFromModel()
        {
            if (Model == null)
            {
                return;
            }

            KeyBytes = (Model as IAuth).GetAuthKey(level);
         }

        /// <summary>
        /// Re-reads the model first, so the answer reflects writes made elsewhere. Any non-zero
        /// byte means present; an empty or all-zero array means absent.
        /// </summary>
        public bool IsKeyPresent()
        {
            UpdateFromModel();

            foreach(byte b in KeyBytes)
            {
                if (b > 0)
                    return true;
            }

            return false;
        }        

        /// <summary>
        /// Uses the bytes as last loaded, without re-reading the model.
        /// </summary>
        public bool IsUnlock()
        {
            string serialNumber;

            return KeyContainer.Instance.CheckHardwareKey(KeyBytes, out serialNumber);
        }

        public void SetKey(string key)
        {            
           KeyString = key;
           SetKey();     
        }

        /// <summary>
        /// Does nothing for empty text. Otherwise the text becomes a KeyCode that is added to the
        /// key container, and the generated hardware key, the same length as the current KeyBytes,
        /// is written and backed up.
        /// </summary>
        public void SetKey()
        {
            if (!String.IsNullOrEmpty(KeyString))
            {
                KeyCode keycode = new KeyCode(KeyString);
                KeyContainer.Instance.AddKey(keycode);
                KeyBytes = KeyContainer.Instance.GenerateHardwareKey(keycode, KeyBytes.Length);
                
                SetKey(KeyBytes);
            }
        }

        /// <summary>
        /// Without a model nothing is written and the backup is not refreshed.
        /// </summary>
        public void SetKey(byte[] key)
        {
            if (Model != null)
            {
                (Model as IAuth).SetAuthKey(level, key);
                 Backup();
            }
        }

        /// <summary>
        /// Writes back the key taken when the Model was set or last written.
        /// </summary>
        public void Restore()
        {          
            SetKey(BackupKeyBytes);            
        }

        /// <summary>
        /// Takes the backup from the model rather than from KeyBytes, so it matches what is
        /// actually stored.
        /// </summary>
        public void Backup()
        {
            if (Model != null)
            {
                BackupKeyBytes = (Model as IAuth).GetAuthKey(level);
            }
        }

        /// <summary>
        /// Empty input passes with a hint message and clears KeyString; the SetKey call then writes
        /// nothing. Non-empty input is kept in KeyString even when it fails. It has to consist of
        /// ASCII letters and digits only and have exactly KeyContainer.KeyNumberLength characters,
        /// and only then is it written through SetKey.
        /// </summary>
        public bool TestKey(string key, out string validationMessage)
        {
            if (String.IsNullOrEmpty(key))
            {                
                validationMessage = Properties.Resources.Enter8AlphanumericCharacters;
                KeyString = "";
                SetKey();
                return true;
            }
            else
            {                
                KeyString = key;

                Regex r = new Regex("^[a-zA-Z0-9]*$");

                if (r.IsMatch(key))
                {
                    if (key.Length < KeyContainer.KeyNumberLength)
                    {
                        // The message gives the number of missing characters and uses the singular
                        // word only when exactly one is missing; the too-long branch counts the
                        // extra characters the same way.
                        int number = KeyContainer.KeyNumberLength - key.Length;
                        if (number > 1)
                        {
                            validationMessage = Properties.Resources.PasswordIsTooShort + " " + number + " " + Properties.Resources.Characters;
                        }
                        else
                        {
                            validationMessage = Properties.Resources.PasswordIsTooShort + " " + number + " " + Properties.Resources.Character;
                        }

                        return false;
                    }
                    else if (key.Length > KeyContainer.KeyNumberLength)
                    {
                        int number = key.Length - KeyContainer.KeyNumberLength ;
                        if (number > 1)
                        {
                            validationMessage = Properties.Resources.PasswordIsTooLong + " " + number + " " + Properties.Resources.Characters;
                        }
                        else
                        {
                            validationMessage = Properties.Resources.PasswordIsTooLong + " " + number + " " + Properties.Resources.Character;
                        }
                        return false;
                    }
                    else
                    {
                        validationMessage = Properties.Resources.PasswordIsValid;
                        
                        KeyString = key;

                        SetKey();              
                        return true;
                    }
                }
                else
                {
                    validationMessage = Properties.Resources.PasswordContainsNotAllowedCharacters;
                    return false;
                }                                
            }
        }

        /// <summary>
        /// True for an empty array or one whose bytes are all zero.
        /// </summary>
        public static bool IsEmpty(byte[] key)
        {
            foreach (byte b in key)
            {
                if (b > 0)
                    return false;
            }

            return true;
        }
    }
}
