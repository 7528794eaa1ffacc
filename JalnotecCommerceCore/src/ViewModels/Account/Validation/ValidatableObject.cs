/*
 * Wraps a value of type T with a list of validation rules and exposes Value, IsValid and Errors
 * for binding. IsValid starts as true and changes only when Validate runs.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Account.Validation
{
	public class ValidatableObject<T> : MvxViewModel
	{
		private T value;
		private bool isValid;
		private IList<string> errors;

		public T Value
		{
			get => value;
			set
			{
				this.value = value;
				RaisePropertyChanged(() => Value);
			}
		}

		public bool IsValid
		{
			get => isValid;
			set
			{
				isValid = value;
				RaisePropertyChanged(() => IsValid);
			}
		}

		public IList<string> Errors
		{
			get => errors;
			set
			{
				errors = value;
				RaisePropertyChanged(() => Errors);
			}
		}

		public IList<IValidationRule<T>> Validations { get; private set; }
  
		public ValidatableObject()
		{
			IsValid = true;
      
			Errors = new List<string>();
			Validations = new List<IValidationRule<T>>();
		}

		/// <summary>
		/// Checks every rule against Value and keeps the message of each failing rule. With no
		/// rules the result is valid. For example, one StringIsRequiredRule with Value "" gives one
		/// error and IsValid false.
		/// </summary>
		public bool Validate()
		{
			Errors.Clear();

		    var validationErrors = Validations.Where(v => !v.Check(Value))
		        .Select(v => v.ValidationMessage);

			// Assigning a new list raises the Errors change notification. The Clear above has
			// already emptied the previous list.
			Errors = validationErrors.ToList();
			IsValid = !Errors.Any();

			return this.IsValid;
		}
	}
}
