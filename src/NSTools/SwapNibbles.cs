namespace mset.NSTools
{
	/// <summary> 
		///  Class for swaping nibbles
		/// </summary> 
	public static class SwapNibbles
	{
		private static int Swap(int x)
		{
			// Only the low byte is kept, so 0x1A gives 0xA1 and higher bits are dropped.
			return ((x & 0x0F) << 4 | (x & 0xF0) >> 4);
		}
	}
}
