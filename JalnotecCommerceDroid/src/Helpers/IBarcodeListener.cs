/*
 * Callback contract for reporting a new barcode or updated detections from a vision detector.
 */
namespace Jalnotec.Commerce.Droid.Helpers
{
	using Android.Gms.Vision;
	using Android.Gms.Vision.Barcodes;

	internal interface IBarcodeListener
	{
		void OnNewBarcode(int idValue, Barcode barcode);

		void OnUpdate(Detector.Detections detections, Java.Lang.Object item);
	}
}
