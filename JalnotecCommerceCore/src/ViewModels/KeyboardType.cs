namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum KeyboardType
    {
        /// <summary>
        /// The default platform keyboard.
        /// </summary>
        Default = 1,

        /// <summary>
        /// iOS -> NumbersAndPunctuation
        /// Android -> InputTypes.ClassNumber
        /// WinPhone -> InputScopeNameValue.Number
        /// </summary>
        Numbers = 2,

        /// <summary>
        /// iOS -> NumbersAndPunctuation
        /// Android -> InputTypes.ClassNumber
        /// WinPhone -> InputScopeNameValue.Number
        /// </summary>
        NumbersAndPunctuation = 3
    }
}
