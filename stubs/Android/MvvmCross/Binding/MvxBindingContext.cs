// Stands in for MvvmCross's binding context (MvvmCross.Binding.BindingContext): holds a data context, runs delayed binds and keeps the applied bindings in step with the data context.
using System;
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// The data context a view binds to, and the bindings applied against it: each follows the
    /// data context as it changes (MvxBinding).
    /// </summary>
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }

        /// <summary>
        /// Applies the binding against the data context from now on.
        /// </summary>
        void AddBinding(MvxBindingDescription description);

        /// <summary>
        /// Runs the action once there is a data context: at once when one is set, otherwise when
        /// the next one is.
        /// </summary>
        void DelayBind(Action action);

        /// <summary>
        /// Ends the applied bindings and forgets the delayed binds not run yet.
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
        private readonly List<MvxBinding> bindings = new List<MvxBinding>();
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
                foreach (var binding in this.bindings.ToArray())
                {
                    binding.DataContext = value;
                }

                if (value != null)
                {
                    this.RunDelayedActions();
                }
            }
        }

        public void AddBinding(MvxBindingDescription description)
        {
            this.bindings.Add(new MvxBinding(description, this.dataContext));
        }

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
            foreach (var binding in this.bindings)
            {
                binding.Dispose();
            }

            this.bindings.Clear();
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
    /// Binds like MvxBindingContext; Dispose ends the bindings.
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
