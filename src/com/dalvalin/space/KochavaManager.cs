/*
 * Singleton component wrapping the Kochava SDK. In Awake it registers an attribution callback,
 * stores the Kochava device ID on PixlogManager and logs it as an action. Its methods serialize
 * event parameters to JSON and fire purchase and tutorial-complete events, plus an identity link
 * sent at most once.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace com.dalvalin.space
{
    public class KochavaManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later instances log an error and leave it unchanged.
        /// </summary>
        public static KochavaManager Instance;

        /// <summary>
        /// Guards LinkEvent so the identity link goes out at most once per instance.
        /// </summary>
        private bool bLinkSent = false;

        void AttributionCallback(string data) 
        {
            Debug.Log("Attribution Data " + data);
        }

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("DUPLICATE MANAGER ERROR " + this);

                // Returning here keeps a duplicate from registering a second callback or logging
                // the device ID again.
                return;
            }

            Instance = this;

            Kochava.AttributionCallback myCallback = AttributionCallback;
            Kochava.SetAttributionCallback(myCallback);

            // Depends on PixlogManager.Instance being set before this Awake runs.
            PixlogManager.Instance.mKochavaDeviceID = Kochava.GetKochavaDeviceId();

            Dictionary<string, string> eventParams = new Dictionary<string, string>();
            eventParams["action_item"] = "getPartnerID";
            eventParams["ad_partner"] = "kochava";
            eventParams["deviceid"] = PixlogManager.Instance.mKochavaDeviceID;

            PixlogManager.Instance.LogAction("Event", eventParams, "https://pixel.example/0s.gif");
        }

        public void PurchaseEvent(string id, string currency, decimal sum)
        {
            string eventName = "Purchase";
        
            //Get our custom event parameters and add/modify to your heart's desire

            Dictionary<string, object> eventParams = new Dictionary<string, object>
            {
                {"id", id},
                {"currency", currency},
                {"sum", sum},
            };

            // FireEvent takes the parameters as a single JSON string, so the dictionary is
            // serialized first.
            string eventDataJsonString = Json.Serialize(eventParams);

            Kochava.FireEvent(eventName, eventDataJsonString);
        }

        public void TutorialComplete(string name)
        {
            string eventName = "Tutorial Complete";

            //Get our custom event parameters and add/modify to your heart's desire

            Dictionary<string, object> eventParams = new Dictionary<string, object>
            {
                {"name", name},
            };

            string eventDataJsonString = Json.Serialize(eventParams);

            Kochava.FireEvent(eventName, eventDataJsonString);
        }


        public void LinkEvent(string covetID, string facebookID)
        {
            if (bLinkSent)
            {
                return;
            }

            Dictionary<string, object> eventParams = new Dictionary<string, object>();

            // This returns before bLinkSent is set, so a later call with a non-empty covetID can
            // still send the link.
            if (string.IsNullOrEmpty(covetID) == true)
            {
                return;
            }

            eventParams["covetId"] = covetID;

            // The facebookId key is optional and added only when a non-empty value is given.
            if (string.IsNullOrEmpty(facebookID) == false)
            {
                eventParams["facebookId"] = facebookID;
            }

            // Triggers identification with the kochava server

            Kochava.IdentityLink(eventParams);

            // Set only after IdentityLink is called, so none of the early returns mark the link as
            // sent.
            bLinkSent = true;
        }

    }
}
