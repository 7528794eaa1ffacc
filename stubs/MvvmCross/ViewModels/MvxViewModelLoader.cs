// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Builds a view model for navigation: through the IoC container (constructor injection),
    /// then Prepare(), then Prepare(parameter) when there is a parameter.
    /// </summary>
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(Type viewModelType);

        IMvxViewModel LoadViewModel<TParameter>(Type viewModelType, TParameter parameter);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(Type viewModelType)
        {
            var viewModel = Construct(viewModelType);
            viewModel.Prepare();
            return viewModel;
        }

        /// <summary>
        /// The view model must take a TParameter, or a parameter of a type the value fits (as with
        /// Navigate(typeof(X), value), where TParameter is the value's static type).
        /// </summary>
        public IMvxViewModel LoadViewModel<TParameter>(Type viewModelType, TParameter parameter)
        {
            var viewModel = Construct(viewModelType);
            viewModel.Prepare();
            if (viewModel is IMvxViewModel<TParameter> typed)
            {
                typed.Prepare(parameter);
                return viewModel;
            }

            var prepare = viewModelType.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxViewModel<>))
                .Select(i => i.GetMethod(nameof(IMvxViewModel<object>.Prepare)))
                .FirstOrDefault(m => parameter == null
                    ? !m.GetParameters()[0].ParameterType.IsValueType
                    : m.GetParameters()[0].ParameterType.IsInstanceOfType(parameter));
            if (prepare == null)
            {
                throw new InvalidOperationException($"{viewModelType.FullName} takes no parameter of type {parameter?.GetType().FullName ?? typeof(TParameter).FullName}.");
            }

            try
            {
                prepare.Invoke(viewModel, new object[] { parameter });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            return viewModel;
        }

        private static IMvxViewModel Construct(Type viewModelType)
        {
            if (!typeof(IMvxViewModel).IsAssignableFrom(viewModelType))
            {
                throw new InvalidOperationException($"{viewModelType.FullName} is not a view model.");
            }

            return (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
        }
    }
}
