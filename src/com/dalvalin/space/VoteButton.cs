using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Marks the vote button of a vote panel, so it can be found by type; the panel handles the
    /// press.
    /// </summary>
    public class VoteButton : MonoBehaviour
    {
    }
}
