/*
 * Abstract base for communication devices: it holds identity and display fields and leaves
 * IsConnected and CanMultipleProgramm to each subclass.
 */
namespace mset.NSComInterface
{
    public abstract class BaseComDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string FirmwareVersion { get; set; }
        public string DisplayedImagePath { get; set; } = "pack://application:,,,/Resources/unknown.png";

        public abstract bool IsConnected();
        public abstract bool CanMultipleProgramm();
    }
}
