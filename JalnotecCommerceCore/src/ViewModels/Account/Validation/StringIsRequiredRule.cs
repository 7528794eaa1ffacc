/*
 * Validation rule that fails for null or empty strings. A string of only spaces passes.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account.Validation
{
	public class StringIsRequiredRule : IValidationRule<string>
	{
	    public string ValidationMessage { get; set; }

		public bool Check(string value)
		{
			return !string.IsNullOrEmpty(value);
		}
	}
}
