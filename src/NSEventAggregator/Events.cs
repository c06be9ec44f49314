/*
 * Declares the one Prism event aggregator of the process and the event types published through it,
 * each typed by the payload it carries. The payloads are strings for write-require changes, error
 * log, client log and interface-choice requests, a memory, updater task requests and states, a
 * waiting-window argument, and a selected communication interface.
 */
using Prism.Events;

namespace mset.NSEventAggregator
{
    /// <summary>
    /// The one event aggregator of the process.
    /// </summary>
    public static class MyEa
    {
        /// <summary>
        /// Created once when the type is first used; every GetEvent call for one event type returns
        /// the same event object, so publishers and subscribers meet on it.
        /// </summary>
        public static IEventAggregator Instance { get; } = new EventAggregator();
    }

    public class WriteRequireChangedEvent : PubSubEvent<string> { }

    public class MemoryChangedEvent : PubSubEvent<NSDevice.NSMemory.Memory> { }

    public class ErrorLogEvent : PubSubEvent<string> { }

    public class ClientLogEvent : PubSubEvent<string> { }

    internal class UpdaterTaskRequestEvent : PubSubEvent<Arguments.UpdaterTaskRequestArg> { }

    internal class UpdaterStateEvent : PubSubEvent<Arguments.UpdaterStateArg> { }

    public class WaitingWindowEvent : PubSubEvent<Arguments.WaitingWindowArgument> { }

    internal class SelectedInterfaceEvent : PubSubEvent<NSComInterface.Model.CommInterface> { }

    namespace DeviceScanning
    {
        public class NeedInterfaceChooseEvent : PubSubEvent<string> { }
    }
}

namespace mset.NSEventAggregator.Arguments
{
    public class WaitingWindowArgument
    {
        public enum DirectionType { UpdatePopup, NotifyFromPopup }

        public DirectionType Direction { get; set; }
        public bool IsVisible { get; set; }
        public string Message { get; set; }
        public bool IsAbort { get; set; }
        public bool Dispose { get; set; }
    }

    internal class UpdaterTaskRequestArg
    {
        public string Token { get; set; }
        public NSFtpUpdater.FtpUpdater.FtpUpdaterTask Task { get; set; }
    }

    internal class UpdaterStateArg
    {
        public string Token { get; set; }
        public NSFtpUpdater.FtpUpdater.FtpUpdaterResult Result { get; set; }
    }
}
