// Stands in for MvvmCross's fluent bindings (MvvmCross.Binding.BindingContext): CreateBindingSet().Bind(view).For(..).To(..).Apply() describes what is bound to what and applies it to the owner's binding context.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MvvmCross.Converters;

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        OneWay
    }
}

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// One binding: which property of which target shows which path of the data context, through
    /// which converter.
    /// </summary>
    public class MvxBindingDescription
    {
        public object Target { get; set; }

        /// <summary>
        /// Null when the binding names no target property (the view's default one).
        /// </summary>
        public string TargetProperty { get; set; }

        /// <summary>
        /// Dotted path into the data context; empty for the data context itself.
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// The declared type of the source path's value.
        /// </summary>
        public Type SourceType { get; set; }

        /// <summary>
        /// A converter name (string) or an IMvxValueConverter, or null.
        /// </summary>
        public object Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object CommandParameter { get; set; }

        public MvxBindingMode Mode { get; set; }
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource>
        where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner owner;
        private readonly List<MvxBindingDescription> descriptions = new List<MvxBindingDescription>();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            this.owner = owner;
        }

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target)
        {
            var description = new MvxBindingDescription { Target = target, SourcePath = string.Empty };
            this.descriptions.Add(description);
            return new MvxFluentBindingDescription<TTarget, TSource>(description);
        }

        /// <summary>
        /// Applies the bindings in the owner's binding context.
        /// </summary>
        public void Apply()
        {
            foreach (var description in this.descriptions)
            {
                this.owner.BindingContext.AddBinding(description);
            }

            this.descriptions.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource>
    {
        private readonly MvxBindingDescription description;

        public MvxFluentBindingDescription(MvxBindingDescription description)
        {
            this.description = description;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(string targetPropertyName)
        {
            this.description.TargetProperty = targetPropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For<TProperty>(Expression<Func<TTarget, TProperty>> targetProperty)
        {
            this.description.TargetProperty = PathOf(targetProperty.Body);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To<TProperty>(Expression<Func<TSource, TProperty>> sourceProperty)
        {
            this.description.SourcePath = PathOf(sourceProperty.Body);
            this.description.SourceType = typeof(TProperty);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion(string converterName, object converterParameter = null)
        {
            this.description.Converter = converterName;
            this.description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion<TConverter>(object converterParameter = null)
            where TConverter : IMvxValueConverter, new()
        {
            this.description.Converter = new TConverter();
            this.description.ConverterParameter = converterParameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> CommandParameter(object parameter)
        {
            this.description.CommandParameter = parameter;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay()
        {
            this.description.Mode = MvxBindingMode.OneWay;
            return this;
        }

        /// <summary>
        /// "A.B.C" for x => x.A.B.C; empty for x => x.
        /// </summary>
        private static string PathOf(Expression body)
        {
            var names = new List<string>();
            var current = body;
            while (true)
            {
                if (current is UnaryExpression unary)
                {
                    current = unary.Operand;
                }
                else if (current is MemberExpression member)
                {
                    names.Insert(0, member.Member.Name);
                    current = member.Expression;
                }
                else if (current is ParameterExpression || current == null)
                {
                    return string.Join(".", names);
                }
                else
                {
                    throw new ArgumentException($"A binding expects a property path such as x => x.Name, not {body}.");
                }
            }
        }
    }
}
