using System.Collections.Generic;

namespace com.dalvalin.space
{
    /// <summary>
    /// A friend's lending state: when the player may borrow from them again (Unix seconds),
    /// whether they are inactive or a favourite, and which of their items are lent out.
    /// </summary>
    public class BorrowInfo
    {
        public long nextBorrow;
        public bool sleeping;
        public bool favorite;
        public HashSet<int> borrowedItems = new HashSet<int>();

        public BorrowInfo() { }
    }

    /// <summary>
    /// An item placed in a room from a friend's inventory.
    /// </summary>
    public class BorrowData
    {
        public int userId;
        public int itemId;
    }
}
