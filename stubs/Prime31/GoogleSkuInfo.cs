// Stands in for the Google billing plug-in (Prime31): a product as the store lists it.
namespace Prime31
{
	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
	}
}
