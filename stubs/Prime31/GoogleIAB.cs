// Stands in for the Google billing plug-in (Prime31's GoogleIAB): there is no Play Store here.
// It lists every product it is asked for at one list price, and answers every purchase as
// cancelled by the player, unpaid. Only a test may set AnswerPaid to have purchases answered paid.
// Answers come on the next frame, as the store's answers come back to the game.
using System;
using System.Collections.Generic;
using MovementEffects;

namespace Prime31
{
	public static class GoogleIAB
	{
		/// <summary>Google Play's response code for a purchase the player cancelled.</summary>
		public const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;

		/// <summary>For tests only: answer purchases as paid.</summary>
		public static bool AnswerPaid { get; set; }

		public const string ListPrice = "$0.99";

		public static void queryInventory(string[] skus)
		{
			var products = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
				products.Add(new GoogleSkuInfo { productId = sku, price = ListPrice });
			Answer(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(products));
		}

		public static void purchaseProduct(string sku)
		{
			if (AnswerPaid)
				Answer(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(new GooglePurchase { productId = sku }));
			else
				Answer(() => GoogleIABManager.purchaseFailedEvent?.Invoke("User canceled.", BILLING_RESPONSE_RESULT_USER_CANCELED));
		}

		static void Answer(Action answer)
		{
			Timing.CallDelayed(0f, answer);
		}
	}

	/// <summary>The plug-in's events, raised when the store answers.</summary>
	public static class GoogleIABManager
	{
		public static Action<List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static Action<GooglePurchase> purchaseSucceededEvent;
		public static Action<string, int> purchaseFailedEvent;
	}

	public class GooglePurchase
	{
		public string productId;
	}
}
