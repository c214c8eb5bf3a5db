/*
 * WPF validation rule that fails when the bound value is null or its text form is empty, returning
 * a short message fragment.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class RequiredValidationRule : ValidationRule
{
	public override ValidationResult Validate(object value, CultureInfo cultureInfo)
	{
		ValidationResult result = new ValidationResult(isValid: true, null);
		if (value == null)
		{
			value = string.Empty;
		}
		// A null value was swapped for an empty string, so null fails like empty text.
		if (value.ToString().Length <= 0)
		{
			result = new ValidationResult(isValid: false, "is a required field.");
		}
		return result;
	}
}
