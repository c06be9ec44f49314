/*
 * Read-only access to a batch number and a serial number as strings.
 */
using System;

namespace mset.NSFeatures.NSTraceability
{
	interface ITraceability
	{
        String GetBatchNumber();
        String GetSerialNumber();
	}
}
