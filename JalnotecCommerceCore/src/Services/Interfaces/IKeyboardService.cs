/*
 * Keyboard show and hide events, with AttachEvents and DetachEvents to hook and unhook them, plus
 * a call to dismiss the keyboard.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System;

    public interface IKeyboardService
    {
        event EventHandler OnKeyboardShow;

        event EventHandler OnKeyboardHide;

        void AttachEvents();

        void DetachEvents();

        void DismissKeyboard();
    }
}
