/*
 * Abstract base for memory IC models: each subclass supplies its memory, block and header layout
 * and the session checks that map a block address and command to a password number, plus a
 * change-notifying UUID.
 */
using mset.NSDevice;
using mset.NSViewModelBase;

namespace mset.NSMemoryIc
{
	public abstract class IcBase : ViewModelBase, ISession
	{
		/// <summary>
		/// Reports the runtime type name, so each concrete subclass shows its own class name.
		/// </summary>
		public string Name
		{
			get
			{
				return GetType().Name;
			}
		}

		public abstract uint GetMemorySize();
		public abstract uint GetBlockSize();
		public abstract uint GetHeaderAddress();
		public abstract uint GetHeaderSize(bool inBlocks);
		public abstract uint GetFirstUserDataBlockAddress();
		public abstract void ResetSession();
		public abstract bool CheckSession(int blockAddress, byte command=0);
		public abstract int GetSessionPasswordNumber(int blockAddress, byte command = 0);
		public abstract void OpenSession(int passwordNumber);
		public FEDM.Core.TagHandler.TH_Base NfcTag { get; set; }


		private string _uuid;
		public string Uuid { get => _uuid; set { _uuid = value; NotifyPropertyChanged("Uuid"); } }

	}
}
