/*
 * An empty BaseManager subclass with only a no-argument constructor.
 */
using UnityEngine;

namespace com.dalvalin.space
{
    public class GameManager : BaseManager {

        public GameManager()
        {
        }
    }
}
