/*
 * Copies settings from a source device's features to a target's in two phases. First, if the
 * source's auth module is marked for writing, the auth keys and lock levels are copied. Second,
 * every lockable feature the source marks for writing is copied. Either phase returns Protected as
 * soon as a key the target already holds isn't recognised as a hardware key. Changes made before
 * that return stay in place. The target CRC is recomputed only if something was set.
 */
using mset.NSDevice.NSAuth;
using mset.NSKeysContainer.Model;

namespace mset.NSDevice
{
    class DeviceCopier
    {
        public enum CopyReturnCode { OK, Protected };

        /// <summary>
        /// Both feature objects must implement IAuth, because they are cast to it throughout.
        /// </summary>
        public static CopyReturnCode Copy(DeviceFeatures source, DeviceFeatures target)
        {

            // Shared by both phases, so a value set in either one triggers the final CRC update.
            bool valueWasSet = false;
            //AUTH FEATURE COPY
            if (source.AuthModule.WriteRequire)
            {
                //fill source and target keys
                for (int i = 1; i <= ((IAuth)target).GetAuthLevelsCount(); i++)
                {
                    // Before a level is overwritten, the key the target already holds there must
                    // be a known hardware key. Otherwise copying stops.
                    if (((IAuth)target).IsKeyLevelPresent(i))
                    {
                        var oldKey = ((IAuth)target).GetAuthKey(i);
                        string name;
                        if (!KeyContainer.Instance.CheckHardwareKey(oldKey, out name))
                        {
                            return CopyReturnCode.Protected;
                        }
                    }

                    //AUTH KEYS LEVELS
                    ((IAuth)target).SetAuthKey(i, ((IAuth)source).GetAuthKey(i));
                    valueWasSet = true;
                }
                //AUTH LOCK BITS -----------
                foreach (var feature in source.AuthModule.Features)
                {
                    // GetFeature resolves class names, with "Auth" mapping to the auth module. A
                    // feature missing on either side is skipped.
                    var fromF = source.GetFeature(feature.ClassName);
                    var toF = target.GetFeature(feature.ClassName);
                    if (fromF != null && toF != null)
                    {
                        var oldLvl = ((IAuth)target).GetFeatureLockLevel(fromF.ClassName);
                        var newLvl = ((IAuth)source).GetFeatureLockLevel(fromF.ClassName);
                        ((IAuth)target).SetFeatureLockLevel(feature.ClassName, newLvl);
                        valueWasSet = true;
                    }
                }
                // Marks the target auth module for writing only if at least one key or lock level
                // was actually set.
                if (valueWasSet == true)
                {
                    target.AuthModule.WriteRequire = true;
                }
            }

            //FEATURES COPY
            foreach (var feature in source.AuthModule.Features)
            {
                var fromF = source.GetFeature(feature.ClassName);
                var toF = target.GetFeature(feature.ClassName);
                if (fromF != null && toF != null)
                {
                    if (fromF.WriteRequire)
                    {
                        //FEATURE BY KEY STATUS -----------
                        var lockLvl = ((IAuth)target).GetFeatureLockLevel(toF.ClassName);
                        // Lock level 0 means the feature is not locked, so no key check is needed.
                        // Once the keys were copied above, the target's own keys were checked
                        // there and its keys and levels are now the source's, so no check is left.
                        if (!source.AuthModule.WriteRequire && lockLvl > 0 && ((IAuth)target).IsKeyLevelPresent(lockLvl))
                        {
                            var tKey = ((IAuth)target).GetAuthKey(lockLvl);
                            string name;
                            if (!KeyContainer.Instance.CheckHardwareKey(tKey, out name))
                            {
                                return CopyReturnCode.Protected;
                            }
                        }

                        // Features of equal version copy themselves directly. Features of
                        // different versions go through FeaturesCopier instead.
                        if (toF.GetVersion() == fromF.GetVersion())
                        {
                            toF.Copy(source);
                        }
                        else
                        {
                            NSFeaturesCopier.FeaturesCopier.Copy(fromF, toF);
                        }

                        //feature value
                        toF.WriteRequire = fromF.WriteRequire;
                        valueWasSet = true;
                    }
                }
            }
            // Runs after all writes, so the CRC covers the final contents.
            if (valueWasSet)
            {
                target.UpdateCrc();
            }
            return CopyReturnCode.OK;
        }

    }
}
