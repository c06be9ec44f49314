namespace mset.NSDevice
{
    /// <summary>
    /// Global state of device used by main
    /// </summary>
        public enum State
        {
            /// <summary>
            /// The explicit 0 makes Scanned the default value, and the following members count up
            /// from it.
            /// </summary>
            Scanned=0,
            Read,
            FailRead,
            Writed,
            FailedWrited,
            WrongDriver,//tag is valid but driver of tag is wrong
        }
}
