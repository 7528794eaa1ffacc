// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Runs a Task-returning action. While a run is going on, CanExecute is false and Execute does
    /// nothing, unless allowConcurrentExecutions is true. Execute (the ICommand path) starts the
    /// run and does not wait; ExecuteAsync can be awaited, and its failure is thrown to the
    /// awaiting caller.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool allowConcurrentExecutions;
        private int running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            this.allowConcurrentExecutions = allowConcurrentExecutions;
        }

        protected bool CanStart => this.allowConcurrentExecutions || Volatile.Read(ref this.running) == 0;

        protected async Task RunAsync(Func<Task> run)
        {
            Interlocked.Increment(ref this.running);
            this.RaiseCanExecuteChanged();
            try
            {
                await run();
            }
            finally
            {
                Interlocked.Decrement(ref this.running);
                this.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Fire and forget, as ICommand.Execute returns nothing; a failure surfaces like an
        /// exception in an async void event handler.
        /// </summary>
        protected static async void Forget(Task task)
        {
            await task;
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return this.CanStart && (this.canExecute == null || this.canExecute());
        }

        public bool CanExecute(object parameter)
        {
            return this.CanExecute();
        }

        public Task ExecuteAsync(object parameter = null)
        {
            return this.CanExecute() ? this.RunAsync(this.execute) : Task.CompletedTask;
        }

        public void Execute()
        {
            Forget(this.ExecuteAsync());
        }

        public void Execute(object parameter)
        {
            this.Execute();
        }
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return this.CanStart && (this.canExecute == null || this.canExecute(parameter));
        }

        bool ICommand.CanExecute(object parameter)
        {
            return this.CanExecute(Cast<T>(parameter));
        }

        public Task ExecuteAsync(T parameter)
        {
            return this.CanExecute(parameter) ? this.RunAsync(() => this.execute(parameter)) : Task.CompletedTask;
        }

        public void Execute(T parameter)
        {
            Forget(this.ExecuteAsync(parameter));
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
