/*
 * A CLO profile made of points, each with a level and a time. It adds an enable flag, a monotony
 * type, and limits and units for both values.
 */
using mset.NSFeatures.NSCloV1.HelperClass;
using System;

namespace mset.NSFeatures.NSCloV1
{
	interface ICloV1
	{
        /// <summary>
        /// Out parameters give the address, offset and mask of a level's authorization bit.
        /// </summary>
        void GetCloAuthorizationBitPosition(int level, out int address, out int offset, out int mask);


		bool IsCloInitialized();
		
		bool GetCLOEnable();
		void SetCLOEnable(bool enable);
		

		
		int GetCLOPointsCount();

		Monotony.Type GetCLOMonotony();
		void SetCLOMonotony(Monotony.Type monotony);

		int GetCLOLevelPointsCount();
		int GetCLOLevel(int point);
		void SetCLOLevel(int point, int value);
		int GetCLOLevelMin();
		int GetCLOLevelMax();
		int GetCLOLevelMinMargin();
		int GetCLOLevelMaxMargin();
		String GetCLOLevelUnit();

		/// <summary>
		/// Time bins come back as one array, whereas each time is read and set by point index.
		/// </summary>
		int[] GetCLOTimeBins();

		int GetCLOTime(int point);
		void SetCLOTime(int point, int value);
		int GetCLOTimeMin();
		int GetCLOTimeMax();
		String GetCLOTimeUnit();
	}
}
