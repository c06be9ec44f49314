using System;

namespace mset.NSDevice.NSAuth
{
	/// <summary>
	/// Auth keys are indexed by level, and feature lock levels are keyed by feature class name.
	/// </summary>
	interface IAuth
	{
        int GetAuthLevelsCount();
        int GetKeyLength();
        bool IsKeyLevelPresent(int level);

        byte[] GetAuthKey(int level);
        void SetAuthKey(int level, byte[] code);

        //returns level only if security block exist, otherwise returns 0
        int GetFeatureLockLevel(String featureClassName);
        void SetFeatureLockLevel(String featureClassName, int level);
    
	}
}
