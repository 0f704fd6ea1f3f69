/*
 * Contract for objects that turn themselves into a string and restore their state from one.
 */
namespace BossRushWin32
{
    interface ISerializable
    {
        string Serialize();
        void Unserialize(string packed);
    }

}
