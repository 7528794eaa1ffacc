namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    /// <summary>
    /// Represents the type of haptic feedback to provide.
    /// </summary>
    public enum HapticType
    {
        /// <summary>
        /// Represents success.
        /// </summary>
        Success,

        /// <summary>
        /// Represents a warning.
        /// </summary>
        Warning,

        /// <summary>
        /// Represents an error.
        /// </summary>
        Error,

        /// <summary>
        /// Represents a small selection change.
        /// </summary>
        Selection
    }

    /// <summary>
    /// Interactions between apps and players usually begin with a gesture or action..
    /// ...and the system should respond right away with some sort of feedback so the player knows something happened.
    /// </summary>
    public interface IHapticFeedbackService
    {
        /// <summary>
        /// Gives the feedback that matches the kind of outcome.
        /// </summary>
        void PerformFeedback(HapticType type);
    }
}
