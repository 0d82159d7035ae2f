using UnityEngine;

namespace com.dalvalin.space
{
    /// <summary>
    /// The help desk's object, created when FEATURE_HELPSHIFT is on. instance stays null while the
    /// feature is off. No help-desk SDK is linked into this build, so the object only marks the
    /// feature as on.
    /// </summary>
    public class HelpShiftManager : MonoBehaviour
    {
        public static HelpShiftManager instance;

        public static void CreateHelpShiftObject()
        {
            if (instance == null)
            {
                new GameObject("HelpShiftManager").AddComponent<HelpShiftManager>();
            }
        }

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            instance = null;
        }
    }
}
