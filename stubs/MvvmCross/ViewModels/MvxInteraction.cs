// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// A request from a view model to its view (focus a field, show the scanner); the view
    /// listens to Requested.
    /// </summary>
    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise()
        {
            this.Requested?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request)
        {
            this.Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
        }
    }
}
