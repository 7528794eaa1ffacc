namespace Jalnotec.Commerce.Core.Services.Interfaces.Enums
{
    using System;

    /// <summary>
    /// Gives a HomeScreenQuickAction value the identifier the platform's home screen shortcut is
    /// registered under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HomeScreenQuickActionAttribute : Attribute
    {
        public HomeScreenQuickActionAttribute(string identifier)
        {
            this.Identifier = identifier;
        }

        public string Identifier { get; }
    }
}
