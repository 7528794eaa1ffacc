// Stands in for Mono.Android: Android.Hardware.Biometrics (the device's fingerprint sensor and the system's biometric prompt).
using System;
using Android.Content;

namespace Android.Hardware.Biometrics
{
    public enum BiometricCode
    {
        Success = 0,
        ErrorNoneEnrolled = 11,
    }

    /// <summary>Reached through Context.GetSystemService(Context.BiometricService).</summary>
    public class BiometricManager : Java.Lang.Object
    {
        /// <summary>A setting of the stand-in device: whether a fingerprint is enrolled (default false).</summary>
        public static bool Enrolled { get; set; }

        public BiometricCode CanAuthenticate()
        {
            return Enrolled ? BiometricCode.Success : BiometricCode.ErrorNoneEnrolled;
        }
    }

    /// <summary>The system's biometric prompt: it prints its title and the user answers at once.</summary>
    public class BiometricPrompt : Java.Lang.Object
    {
        private readonly string title;

        private BiometricPrompt(string title)
        {
            this.title = title;
        }

        /// <summary>A setting of the stand-in device: whether the finger the user lays on the sensor matches (default false).</summary>
        public static bool FingerMatches { get; set; }

        public void Authenticate(AuthenticationCallback callback)
        {
            var matches = BiometricManager.Enrolled && FingerMatches;
            Console.WriteLine($"[BiometricPrompt] {this.title}: " + (matches ? "recognised" : "not recognised"));
            if (matches)
            {
                callback.OnAuthenticationSucceeded(new AuthenticationResult());
            }
            else
            {
                callback.OnAuthenticationFailed();
            }
        }

        public class Builder : Java.Lang.Object
        {
            private string title;

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public BiometricPrompt Build()
            {
                return new BiometricPrompt(this.title);
            }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
        }
    }
}
