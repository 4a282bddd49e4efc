/*
 * WPF validation rule that fails with the message "Required" when the value's text is empty, and
 * passes anything else.
 */
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            if (value == null)
            {
                // Turning null into an empty string lets the length check below run without a null
                // reference, so null also fails.
                value = string.Empty;
            }
            if (value.ToString().Length <= 0)
            {
                result = new ValidationResult(false, "Required");
            }
            return result;
        }
    }
}
