/*
 * Session checks per block address and optional command byte, mapped to a password number that
 * OpenSession takes.
 */
namespace mset.NSDevice
{
    interface ISession
    {
        void ResetSession();
        bool CheckSession(int blockAddress, byte command = 0x00);
        int GetSessionPasswordNumber(int blockAddress, byte command = 0x00);
        void OpenSession(int passwordNumber);
    }
}
