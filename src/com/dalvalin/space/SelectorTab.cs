using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.dalvalin.space
{
    /// <summary>
    /// A tab of the leaderboards selector; pressing it passes its index to the handler.
    /// </summary>
    public class SelectorTab : MonoBehaviour
    {
        public int index;
        public Text label;

        private Action<int> onPressed;

        public void SetPressedHandler(Action<int> handler)
        {
            onPressed = handler;
        }

        public void OnPressed()
        {
            onPressed(index);
        }
    }
}
