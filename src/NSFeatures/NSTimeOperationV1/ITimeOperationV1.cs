/*
 * An operating time and a total operating time, both doubles, with an initialization check and a
 * reset.
 */
namespace mset.NSFeatures.NSTimeOperationV1
{
	interface ITimeOperationV1
	{
		bool IsTimeOperationInitialized();
		double GetOperatingTime();
		void SetOperatingTime(double time);
		double GetTotalOperatingTime();
		void SetTotalOperatingTime(double time);
		void ResetOperatingTime();
	}
}
