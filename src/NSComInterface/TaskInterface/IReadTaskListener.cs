/*
 * Callbacks through which a read task reports how it ended. The Device is passed on memory success
 * or failure, and a count for an invalid inventory.
 */
using mset.NSDevice;

namespace mset.NSComInterface.TaskInterface
{
    interface IReadTaskListener
    {
        void ReadTaskMemorySuccess(Device driver);
        void ReadTaskMemoryFailed(Device driver);
        void ReadTaskInvalidInventory(int count);
        void ReadTaskComDeviceProblem();
        void ReadTaskAbort();
        void ReadTaskTimeout();
    }
}
