// Stand-in for the Adjust SDK: CreateAdjustObject puts the SDK's object in the scene; nothing is
// tracked.
using UnityEngine;

namespace com.adjust.sdk
{
    public class Adjust : MonoBehaviour
    {
        public static void CreateAdjustObject()
        {
            if (FindObjectOfType<Adjust>() == null) new GameObject("Adjust").AddComponent<Adjust>();
        }
    }
}
