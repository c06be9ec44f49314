/*
 * Reads and sets an AOC current with its unit and min–max limits, and reports initialization and
 * enable status.
 */
namespace mset.NSFeatures.NSAocV1
{
	interface IAocV1
	{
		/// <summary>
		/// Out parameters give the address, offset and mask of a level's authorization bit.
		/// </summary>
		void GetAocAuthorizationBitPosition(int level, out int address, out int offset, out int mask);

		bool IsAOCInitialized();
		bool IsAOCEnable();
		int GetAOCCurrent();
		void SetAOCCurrent(int value);
        string GetAOCUnit();
		int GetAOCMinCurrent();
		int GetAOCMaxCurrent();
	}
}
