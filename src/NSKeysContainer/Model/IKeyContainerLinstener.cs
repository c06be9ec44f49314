/*
 * A listener told through KeyAdded, with no arguments, when a key is added.
 */
namespace mset.NSKeysContainer.Model
{
	interface IKeyContainerLinstener
	{
		void KeyAdded();
	}
}
