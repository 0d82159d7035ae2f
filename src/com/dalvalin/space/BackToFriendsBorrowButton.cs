/*
 * A scroll header whose back button clears the chosen friend by passing null; pressing the header
 * itself does nothing.
 */
using UnityEngine;

namespace com.dalvalin.space
{
    public class BackToFriendsBorrowButton : UIScrollHeader 
    {
        public void OnBackPressed()
        {
            ChallengeManager.Instance.SelectFriend(null);
        }

        public override void OnPressed()
        {
            
        }
    }
}
