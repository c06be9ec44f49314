/*
 * Public callbacks through which a write task reports its start and each tag's Device. It also
 * reports inventory and failure counts, the programmed count on success, and failure reasons as
 * text.
 */
using mset.NSDevice;

namespace mset.NSComInterface.TaskInterface
{
    public interface IWriteTaskListener
    {
        void WriteTaskStart();
        void WriteTaskTag(Device driver);
        void WriteTaskMemorySuccess(int programmedCount);
        void WriteTaskMemoryFailed();
        void WriteTaskInventory(int count);
        void WriteTaskFails(int count);
        void WriteTaskFailMessage(string reason);
    }
}
