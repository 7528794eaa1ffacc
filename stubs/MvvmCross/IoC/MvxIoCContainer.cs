// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MvvmCross.IoC
{
    /// <summary>
    /// The container behind Mvx.IoCProvider. A registration for an interface replaces any earlier
    /// one. Types are built by constructor injection: the public constructor with the most
    /// parameters that can all be resolved is used.
    /// </summary>
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;

        T Resolve<T>() where T : class;

        bool TryResolve<T>(out T resolved) where T : class;

        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;

        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;

        void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;

        void RegisterType<TInterface>(Func<TInterface> factory) where TInterface : class;

        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;

        T IoCConstruct<T>() where T : class;

        object IoCConstruct(Type type);
    }

    public class MvxIoCContainer : IMvxIoCProvider
    {
        private readonly ConcurrentDictionary<Type, Func<object>> resolvers = new ConcurrentDictionary<Type, Func<object>>();

        // Types being built on this thread, so a constructor cycle fails with its path instead of
        // overflowing the stack.
        private readonly ThreadLocal<Stack<Type>> building = new ThreadLocal<Stack<Type>>(() => new Stack<Type>());

        public bool CanResolve<T>() where T : class
        {
            return this.CanResolve(typeof(T));
        }

        private bool CanResolve(Type type)
        {
            return this.resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class
        {
            return (T)this.Resolve(typeof(T));
        }

        private object Resolve(Type type)
        {
            if (!this.resolvers.TryGetValue(type, out var resolver))
            {
                // MvvmCross throws its own MvxIoCResolveException here, not
                // InvalidOperationException, so code that catches by type behaves differently.
                throw new InvalidOperationException($"MvxIoC: nothing is registered for {type.FullName}.");
            }

            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            if (this.resolvers.TryGetValue(typeof(T), out var resolver))
            {
                resolved = (T)resolver();
                return true;
            }

            resolved = null;
            return false;
        }

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
        {
            this.resolvers[typeof(TInterface)] = () => instance;
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            this.resolvers[typeof(TInterface)] = Once(() => this.IoCConstruct(typeof(TType)));
        }

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            var instance = this.IoCConstruct(typeof(TType));
            this.resolvers[typeof(TInterface)] = () => instance;
        }

        public void RegisterType<TInterface>(Func<TInterface> factory) where TInterface : class
        {
            this.resolvers[typeof(TInterface)] = () => factory();
        }

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            this.resolvers[typeof(TInterface)] = () => this.IoCConstruct(typeof(TType));
        }

        public T IoCConstruct<T>() where T : class
        {
            return (T)this.IoCConstruct(typeof(T));
        }

        public object IoCConstruct(Type type)
        {
            var stack = this.building.Value;
            if (stack.Contains(type))
            {
                var path = string.Join(" -> ", stack.Reverse().Concat(new[] { type }).Select(t => t.Name));
                throw new InvalidOperationException($"MvxIoC: constructor cycle {path}.");
            }

            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .ToList();
            if (constructors.Count == 0)
            {
                throw new InvalidOperationException($"MvxIoC: {type.FullName} has no public constructor.");
            }

            // MvvmCross takes the constructor with the most parameters and fails on any of them
            // that can't be resolved and has no default. This stub instead falls back to the
            // longest constructor whose parameters all resolve or have defaults. For example, with
            // (IA, IB) and (IA), where only IA is registered, this stub builds with (IA).
            var constructor = constructors.FirstOrDefault(c => c.GetParameters().All(this.CanFill));
            if (constructor == null)
            {
                var missing = constructors[0].GetParameters().First(p => !this.CanFill(p));
                throw new InvalidOperationException($"MvxIoC: cannot build {type.FullName}: nothing is registered for parameter '{missing.Name}' ({missing.ParameterType.FullName}).");
            }

            stack.Push(type);
            try
            {
                var arguments = constructor.GetParameters()
                    .Select(p => this.CanResolve(p.ParameterType) ? this.Resolve(p.ParameterType) : p.DefaultValue)
                    .ToArray();
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                stack.Pop();
            }
        }

        /// <summary>
        /// Builds the value on first use, once, under a lock. A failed build is not remembered, so
        /// a later resolve tries again.
        /// </summary>
        private static Func<object> Once(Func<object> factory)
        {
            var gate = new object();
            object value = null;
            var built = false;
            return () =>
            {
                if (Volatile.Read(ref built))
                {
                    return value;
                }

                lock (gate)
                {
                    if (!built)
                    {
                        value = factory();
                        Volatile.Write(ref built, true);
                    }

                    return value;
                }
            };
        }

        private bool CanFill(ParameterInfo parameter)
        {
            return this.CanResolve(parameter.ParameterType) || parameter.HasDefaultValue;
        }
    }
}
