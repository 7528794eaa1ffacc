// Stands in for MvvmCross's binding context (MvvmCross.Binding.BindingContext): holds a data context, runs delayed binds and records applied bindings; there is no binding engine.
using System;
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// The data context a view binds to. Bindings applied to it are only recorded (Bindings);
    /// nothing copies values between the view and the data context.
    /// </summary>
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }

        IList<MvxBindingDescription> Bindings { get; }

        /// <summary>
        /// Runs the action once there is a data context: at once when one is set, otherwise when
        /// the next one is.
        /// </summary>
        void DelayBind(Action action);

        /// <summary>
        /// Forgets the recorded bindings and the delayed binds not run yet.
        /// </summary>
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<Action> delayedActions = new List<Action>();
        private object dataContext;

        public MvxBindingContext()
            : this(null)
        {
        }

        public MvxBindingContext(object dataContext)
        {
            this.dataContext = dataContext;
        }

        public object DataContext
        {
            get => this.dataContext;
            set
            {
                this.dataContext = value;
                if (value != null)
                {
                    this.RunDelayedActions();
                }
            }
        }

        public IList<MvxBindingDescription> Bindings { get; } = new List<MvxBindingDescription>();

        public void DelayBind(Action action)
        {
            if (this.dataContext != null)
            {
                action();
                return;
            }

            this.delayedActions.Add(action);
        }

        public void ClearAllBindings()
        {
            this.Bindings.Clear();
            this.delayedActions.Clear();
        }

        private void RunDelayedActions()
        {
            var actions = this.delayedActions.ToArray();
            this.delayedActions.Clear();
            foreach (var action in actions)
            {
                action();
            }
        }
    }

    /// <summary>
    /// Binds like MvxBindingContext, on the calling thread; Dispose forgets the bindings.
    /// </summary>
    public class MvxTaskBasedBindingContext : MvxBindingContext, IDisposable
    {
        public void Dispose()
        {
            this.ClearAllBindings();
        }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner)
            where TOwner : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
        }

        public static void DelayBind(this IMvxBindingContextOwner owner, Action action)
        {
            owner.BindingContext.DelayBind(action);
        }

        public static void ClearAllBindings(this IMvxBindingContextOwner owner)
        {
            owner.BindingContext.ClearAllBindings();
        }
    }
}
