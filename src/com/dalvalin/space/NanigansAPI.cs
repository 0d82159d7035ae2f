/*
 * Binds to an Android Java wrapper class at Start and forwards purchase events to it, along with
 * the current user ID. The first instance to run Awake becomes Instance; later instances log an
 * error and leave it unchanged.
 */
using UnityEngine;
using System;

namespace com.dalvalin.space
{
	public class NanigansAPI : MonoBehaviour
	{
		public static NanigansAPI Instance;

		[Flags]
		public enum SharingFlags { Image = 1 }

		[System.Runtime.InteropServices.DllImport("__Internal")]
		private static extern float UnityTrackPurchase(float value, string sku, double qty, string currencyCode, string userID );

		// Use this for initialization
		void Awake()
		{
			if( Instance != null )
			{
				Debug.LogError( "DUPLICATE MANAGER ERROR " + this );
				return;
			}
			Instance = this;
		}

		void Start()
		{
			InitAndroid();
		}

		public AndroidJavaClass javaClass;
		public AndroidJavaObject activity;

		public void InitAndroid()
		{
			try
			{
				javaClass = new AndroidJavaClass("com.dalvalin.home.AndroidInterface.NanigansWrapper");
				activity = javaClass.GetStatic<AndroidJavaObject>("mContext");
				javaClass.CallStatic("InitNanigansEventManager", PixlogManager.Instance.GetUserID());
			}
			catch (Exception e)
			{
				string exceptionText = e.ToString();
				// Only the first 200 characters of the exception text are logged.
				Debug.Log("java Class exception: " + exceptionText.Substring(0, Mathf.Min(200, exceptionText.Length)));
			}
		}

		public void TrackPurchase( string name, float value, string currencyCode, string uniqueTransactionID )
		{
			double quantity = 1.00;
			// The item name is passed in the SKU position, and the quantity is fixed at 1.
			javaClass.CallStatic( "TrackPurchaseEvent", value, name, quantity, currencyCode, PixlogManager.Instance.GetUserID());
        }
    }
}
