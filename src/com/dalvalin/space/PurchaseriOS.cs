using UnityEngine;

namespace com.dalvalin.space
{
	/// <summary>
	/// The App Store purchaser IAPManager adds on iOS. This build targets Android, so it holds
	/// nothing.
	/// </summary>
	public class PurchaseriOS : MonoBehaviour
	{
	}
}
