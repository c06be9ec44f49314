/*
 * Device type for DALI whose connection and multi-programming queries both throw
 * NotSupportedException instead of answering.
 */
using System;

namespace mset.NSComInterface.Dali
{
    internal class DaliInterfaceDevice : BaseComDevice
    {
        public override bool IsConnected()
        {
            throw new NotSupportedException();
        }

        public override bool CanMultipleProgramm()
        {
            throw new NotSupportedException();
        }
    }
}
