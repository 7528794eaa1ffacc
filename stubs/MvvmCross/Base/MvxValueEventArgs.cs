// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;

namespace MvvmCross.Base
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            this.Value = value;
        }

        public T Value { get; }
    }
}
