// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Watches a task for binding: raises PropertyChanged when it ends. A failure is kept in
    /// Exception and not thrown again.
    /// </summary>
    public sealed class MvxNotifyTask : INotifyPropertyChanged
    {
        private MvxNotifyTask(Task task)
        {
            this.Task = task;
            this.WatchAsync(task);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task Task { get; }

        public bool IsCompleted => this.Task.IsCompleted;

        public bool IsFaulted => this.Task.IsFaulted;

        public Exception Exception => this.Task.Exception?.GetBaseException();

        public static MvxNotifyTask Create(Func<Task> asyncAction)
        {
            Task task;
            try
            {
                task = asyncAction();
            }
            catch (Exception e)
            {
                task = System.Threading.Tasks.Task.FromException(e);
            }

            return new MvxNotifyTask(task);
        }

        private async void WatchAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
                // Kept in Exception.
            }

            var handler = this.PropertyChanged;
            if (handler == null)
            {
                return;
            }

            handler(this, new PropertyChangedEventArgs(nameof(this.IsCompleted)));
            if (task.IsFaulted)
            {
                handler(this, new PropertyChangedEventArgs(nameof(this.IsFaulted)));
                handler(this, new PropertyChangedEventArgs(nameof(this.Exception)));
            }
        }
    }
}
