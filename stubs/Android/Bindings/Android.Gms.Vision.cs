// Stands in for the Google Play Services Vision binding (Xamarin.GooglePlayServices.Vision): Android.Gms.Vision and Android.Gms.Vision.Barcodes.
using Android.Content;

namespace Android.Gms.Vision
{
    /// <summary>
    /// A detector; the stand-in has no camera frames, so it never reports anything.
    /// </summary>
    public abstract class Detector : Java.Lang.Object
    {
        public bool IsOperational => false;

        public void SetProcessor(IProcessor processor)
        {
        }

        public interface IProcessor
        {
        }

        public class Detections : Java.Lang.Object
        {
        }
    }

    /// <summary>
    /// Follows one detected item; SetProcessor's processor calls these as items appear and change.
    /// </summary>
    public class Tracker : Java.Lang.Object
    {
        public virtual void OnNewItem(int idValue, Java.Lang.Object item)
        {
        }

        public virtual void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
        }
    }

    public class MultiProcessor : Java.Lang.Object, Detector.IProcessor
    {
        public interface IFactory
        {
            Tracker Create(Java.Lang.Object item);
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(IFactory factory)
            {
            }

            public MultiProcessor Build()
            {
                return new MultiProcessor();
            }
        }
    }

    public enum CameraFacing
    {
        Back = 0,
        Front = 1,
    }

    public class CameraSource : Java.Lang.Object
    {
        public CameraSource Start()
        {
            return this;
        }

        public void Stop()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context, Detector detector)
            {
            }

            public Builder SetRequestedPreviewSize(int width, int height)
            {
                return this;
            }

            public Builder SetFacing(CameraFacing facing)
            {
                return this;
            }

            public Builder SetRequestedFps(float fps)
            {
                return this;
            }

            public Builder SetAutoFocusEnabled(bool autoFocusEnabled)
            {
                return this;
            }

            public CameraSource Build()
            {
                return new CameraSource();
            }
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    public class Barcode : Java.Lang.Object
    {
        public string RawValue { get; set; }

        public int Format { get; set; }
    }

    public class BarcodeDetector : Detector
    {
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public BarcodeDetector Build()
            {
                return new BarcodeDetector();
            }
        }
    }
}
