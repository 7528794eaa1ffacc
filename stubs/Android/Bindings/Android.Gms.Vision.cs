// Stands in for the Google Play Services Vision binding (Xamarin.GooglePlayServices.Vision): Android.Gms.Vision and Android.Gms.Vision.Barcodes.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Gms.Vision
{
    /// <summary>
    /// A detector; it reports what a started camera source sees (CameraSource.See) to its
    /// processor.
    /// </summary>
    public abstract class Detector : Java.Lang.Object
    {
        private IProcessor processor;

        public bool IsOperational => false;

        public void SetProcessor(IProcessor processor)
        {
            this.processor = processor;
        }

        internal void Detect(Java.Lang.Object item)
        {
            this.processor?.ReceiveDetection(item);
        }

        public interface IProcessor
        {
            void ReceiveDetection(Java.Lang.Object item);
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

    /// <summary>
    /// Gives each new item a tracker of its own from the factory and tells it of the item.
    /// </summary>
    public class MultiProcessor : Java.Lang.Object, Detector.IProcessor
    {
        private readonly IFactory factory;
        private int lastId;

        private MultiProcessor(IFactory factory)
        {
            this.factory = factory;
        }

        public interface IFactory
        {
            Tracker Create(Java.Lang.Object item);
        }

        void Detector.IProcessor.ReceiveDetection(Java.Lang.Object item)
        {
            this.factory?.Create(item)?.OnNewItem(++this.lastId, item);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly IFactory factory;

            public Builder(IFactory factory)
            {
                this.factory = factory;
            }

            public MultiProcessor Build()
            {
                return new MultiProcessor(this.factory);
            }
        }
    }

    public enum CameraFacing
    {
        Back = 0,
        Front = 1,
    }

    /// <summary>
    /// The camera feeding a detector while started. The stand-in has no camera frames: See is what
    /// the camera is pointed at.
    /// </summary>
    public class CameraSource : Java.Lang.Object
    {
        private static readonly List<CameraSource> Started = new List<CameraSource>();
        private readonly Detector detector;

        private CameraSource(Detector detector)
        {
            this.detector = detector;
        }

        /// <summary>
        /// A barcode in front of the camera: each started camera source hands it to its detector.
        /// False when no camera is started.
        /// </summary>
        public static bool See(Barcodes.Barcode barcode)
        {
            var started = Started.ToList();
            foreach (var source in started)
            {
                source.detector?.Detect(barcode);
            }

            return started.Count > 0;
        }

        public CameraSource Start()
        {
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }

            return this;
        }

        public void Stop()
        {
            Started.Remove(this);
        }

        public void Release()
        {
            this.Stop();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Detector detector;

            public Builder(Context context, Detector detector)
            {
                this.detector = detector;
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
                return new CameraSource(this.detector);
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
