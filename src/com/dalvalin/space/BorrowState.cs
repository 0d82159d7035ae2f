/*
 * States a friend-borrowing action can be in, from Unknown to NoFriends.
 */
namespace com.dalvalin.space
{
    public enum BorrowState { Unknown, Ready, Cooldown, NotConnected, NoFriends }
}
