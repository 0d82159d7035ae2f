using System;
using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// Base of every screen. ScreenManager calls init once when it creates the screen, SetData and
    /// open each time it is shown, TransitionToSelf when it is requested while already open, and
    /// close when it leaves the stack.
    /// </summary>
    public class UIScreen : MonoBehaviour
    {
        public event Action OnClose;

        /// <summary>
        /// Prefab that SubHeaderController shows while this screen is open; null shows none.
        /// </summary>
        public GameObject subHeader;

        public CacheSetting cacheSetting = CacheSetting.NeverCache;

        public virtual void init()
        {
        }

        public virtual void open()
        {
        }

        public virtual void close()
        {
            if (OnClose != null)
            {
                OnClose();
            }
        }

        public virtual void SetData(object o)
        {
        }

        public virtual void TransitionToSelf(object o)
        {
        }

        /// <summary>
        /// True when the screen handled Back itself; false lets ScreenManager go back a screen.
        /// </summary>
        public virtual bool OnBackPressedHandler()
        {
            return false;
        }
    }
}
