/*
 * GeneralChat is 0, and the next two follow implicitly as 1 and 2.
 */
namespace ZALRELIN.Device.Base
{
    public enum ChatType
    {
        GeneralChat = 0,
        GroupChat,
        BroadcastChat
    }
}
