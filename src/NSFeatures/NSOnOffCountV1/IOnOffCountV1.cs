/*
 * An on/off counter that can be read, set, reset and checked for initialization.
 */
namespace mset.NSFeatures.NSOnOffCountV1
{
    interface IOnOffCountV1
    {
        bool IsOnOffCountInitialized();
        int GetOnOffCount();
        void SetOnOffCount(int count);
        void ResetOnOffCounter();
    }
}
