// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();

        void Execute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    /// <summary>
    /// Shared CanExecute plumbing. A command whose CanExecute is false does nothing on Execute.
    /// </summary>
    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            // Handlers are held strongly and called on the raising thread. MvvmCross by default
            // holds CanExecuteChanged handlers weakly and can raise the event on the UI thread.
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A parameter that does not fit T is read as default(T), as a binding may pass null or
        /// an unrelated object.
        /// </summary>
        protected static T Cast<T>(object parameter)
        {
            return parameter is T value ? value : default(T);
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return this.canExecute == null || this.canExecute();
        }

        public bool CanExecute(object parameter)
        {
            return this.CanExecute();
        }

        public void Execute()
        {
            if (this.CanExecute())
            {
                this.execute();
            }
        }

        public void Execute(object parameter)
        {
            this.Execute();
        }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return this.CanExecute(Cast<T>(parameter));
        }

        public void Execute(T parameter)
        {
            if (this.CanExecute(parameter))
            {
                this.execute(parameter);
            }
        }

        public void Execute(object parameter)
        {
            this.Execute(Cast<T>(parameter));
        }

        public void Execute()
        {
            this.Execute(default(T));
        }
    }
}
