// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Navigate builds the view model (IMvxViewModelLoader: IoC, Prepare(), Prepare(parameter)),
    /// starts Initialize, hands an MvxViewModelInstanceRequest to the IMvxViewPresenter registered
    /// in Mvx.IoCProvider (if any), then waits for Initialize. The Navigate overloads that return
    /// a result then wait until the view model is closed and return what it was closed with
    /// (default when closed without a result). The presentation bundle's values become the
    /// request's PresentationValues.
    /// </summary>
    public interface IMvxNavigationService
    {
        /// <summary>
        /// Raised for every view model closed through Close.
        /// </summary>
        event EventHandler<IMvxNavigateEventArgs> AfterClose;

        Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>;

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);

        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Kept as a constructor dependency of the navigation service; this stand-in stores nothing
    /// in it.
    /// </summary>
    public interface IMvxNavigationCache
    {
    }

    public class MvxNavigationCache : IMvxNavigationCache
    {
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly object gate = new object();
        private readonly List<MvxViewModelRequest> requests = new List<MvxViewModelRequest>();
        private readonly List<IMvxViewModel> openViewModels = new List<IMvxViewModel>();
        private readonly Dictionary<IMvxViewModel, TaskCompletionSource<object>> pendingResults =
            new Dictionary<IMvxViewModel, TaskCompletionSource<object>>(ReferenceEqualityComparer.Instance);

        public MvxNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader)
        {
            this.NavigationCache = navigationCache ?? new MvxNavigationCache();
            this.ViewModelLoader = viewModelLoader ?? new MvxViewModelLoader();
        }

        public event EventHandler<IMvxNavigateEventArgs> AfterClose;

        protected IMvxNavigationCache NavigationCache { get; }

        protected IMvxViewModelLoader ViewModelLoader { get; }

        /// <summary>
        /// Every request handed to the presenter (or, with none, recorded as shown), oldest first.
        /// </summary>
        public IReadOnlyList<MvxViewModelRequest> Requests
        {
            get
            {
                lock (this.gate)
                {
                    // Only this stub keeps the record of requests behind Requests and
                    // OpenViewModels; MvvmCross's navigation service has no such properties.
                    return this.requests.ToList();
                }
            }
        }

        /// <summary>
        /// View models shown and not yet closed through Close, oldest first.
        /// </summary>
        public IReadOnlyList<IMvxViewModel> OpenViewModels
        {
            get
            {
                lock (this.gate)
                {
                    return this.openViewModels.ToList();
                }
            }
        }

        /// <summary>
        /// The most recently shown view model that is still open, or null.
        /// </summary>
        public IMvxViewModel CurrentViewModel => this.OpenViewModels.LastOrDefault();

        public Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return this.ShowAsync(this.ViewModelLoader.LoadViewModel(viewModelType), presentationBundle, null);
        }

        public Task<bool> Navigate<TParameter>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return this.ShowAsync(this.ViewModelLoader.LoadViewModel(viewModelType, param), presentationBundle, null);
        }

        public Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return this.ShowForResultAsync<TResult>(this.ViewModelLoader.LoadViewModel(viewModelType, param), presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            return this.Navigate(typeof(TViewModel), presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            return this.Navigate(typeof(TViewModel), param, presentationBundle, cancellationToken);
        }

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            return this.Navigate<TParameter, TResult>(typeof(TViewModel), param, presentationBundle, cancellationToken);
        }

        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            return this.CloseAsync(viewModel, null);
        }

        public Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            return this.CloseAsync(viewModel, result);
        }

        /// <summary>
        /// The presenter registered now, or null.
        /// </summary>
        protected virtual IMvxViewPresenter GetPresenter()
        {
            // This stub looks the presenter up in Mvx.IoCProvider at each show and close, and
            // counts the view model as shown or closed when no presenter is registered.
            // MvvmCross's own navigation service goes through its IMvxViewDispatcher instead: it
            // shows with ShowViewModel and closes with a close presentation hint.
            return Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter) ? presenter : null;
        }

        private async Task<TResult> ShowForResultAsync<TResult>(IMvxViewModel viewModel, IMvxBundle presentationBundle, CancellationToken cancellationToken)
        {
            var closed = new TaskCompletionSource<object>();
            if (viewModel is IMvxViewModelResult<TResult> resultViewModel)
            {
                resultViewModel.CloseCompletionSource = closed;
            }

            if (!await this.ShowAsync(viewModel, presentationBundle, closed))
            {
                return default(TResult);
            }

            using (cancellationToken.Register(() => closed.TrySetCanceled()))
            {
                try
                {
                    var result = await closed.Task;
                    return result is TResult typed ? typed : default(TResult);
                }
                finally
                {
                    lock (this.gate)
                    {
                        this.pendingResults.Remove(viewModel);
                    }
                }
            }
        }

        private async Task<bool> ShowAsync(IMvxViewModel viewModel, IMvxBundle presentationBundle, TaskCompletionSource<object> closed)
        {
            var request = new MvxViewModelInstanceRequest(viewModel)
            {
                PresentationValues = new Dictionary<string, string>(presentationBundle?.Data ?? new Dictionary<string, string>())
            };

            lock (this.gate)
            {
                this.requests.Add(request);
                this.openViewModels.Add(viewModel);
                if (closed != null)
                {
                    this.pendingResults[viewModel] = closed;
                }
            }

            Task initialize;
            try
            {
                initialize = viewModel.Initialize() ?? Task.CompletedTask;
            }
            catch (Exception e)
            {
                initialize = Task.FromException(e);
            }

            var presenter = this.GetPresenter();
            var shown = presenter == null || await presenter.Show(request);
            if (!shown)
            {
                lock (this.gate)
                {
                    this.openViewModels.Remove(viewModel);
                    this.pendingResults.Remove(viewModel);
                }
            }

            await initialize;
            return shown;
        }

        /// <summary>
        /// Closes the view, then raises AfterClose, then completes the wait of whoever navigated
        /// here for a result, so that caller goes on with the view already gone.
        /// </summary>
        private async Task<bool> CloseAsync(IMvxViewModel viewModel, object result)
        {
            TaskCompletionSource<object> closed;
            lock (this.gate)
            {
                this.pendingResults.Remove(viewModel, out closed);
            }

            // Detached first, so the view's ViewDestroy during the close does not complete the
            // wait with the default result.
            DetachCloseCompletionSource(viewModel);

            var presenter = this.GetPresenter();
            var done = presenter == null || await presenter.Close(viewModel);

            lock (this.gate)
            {
                this.openViewModels.Remove(viewModel);
            }

            this.AfterClose?.Invoke(this, new MvxNavigateEventArgs(viewModel));
            closed?.TrySetResult(result);
            return done;
        }

        private static void DetachCloseCompletionSource(IMvxViewModel viewModel)
        {
            var resultInterface = viewModel.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxViewModelResult<>));
            resultInterface?.GetProperty(nameof(IMvxViewModelResult<object>.CloseCompletionSource)).SetValue(viewModel, null);
        }
    }
}
