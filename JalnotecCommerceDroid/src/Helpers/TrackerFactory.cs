namespace Jalnotec.Commerce.Droid.Helpers
{
    using Android.Gms.Vision;
    using Android.Gms.Vision.Barcodes;

    /// <summary>
    /// Gives the barcode detector one tracker per detected barcode; each tracker reports to the
    /// listener.
    /// </summary>
    internal class TrackerFactory : Java.Lang.Object, MultiProcessor.IFactory
    {
        private readonly IBarcodeListener listener;

        public TrackerFactory(IBarcodeListener listener)
        {
            this.listener = listener;
        }

        public Tracker Create(Java.Lang.Object item)
        {
            return new BarcodeTracker(this.listener);
        }

        private class BarcodeTracker : Tracker
        {
            private readonly IBarcodeListener listener;

            public BarcodeTracker(IBarcodeListener listener)
            {
                this.listener = listener;
            }

            /// <summary>
            /// An item that is not a barcode reaches the listener as null.
            /// </summary>
            public override void OnNewItem(int idValue, Java.Lang.Object item)
            {
                this.listener.OnNewBarcode(idValue, item as Barcode);
            }

            public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
            {
                this.listener.OnUpdate(detections, item);
            }
        }
    }
}
