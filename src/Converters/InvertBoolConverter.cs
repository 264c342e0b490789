/*
 * Two-way WPF converter that negates a bool. It derives from ConverterMarkupExtension, so it can
 * be used inline in XAML bindings.
 */
using System;
using System.Windows.Data;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Converters
{
    [ValueConversion(sourceType: typeof(bool), targetType: typeof(bool))]
    public class InvertBoolConverter : ConverterMarkupExtension<InvertBoolConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The null check is already covered by the is test. A null or non-bool input falls
            // through and yields true.
            if (value != null && value is bool)
            {
                return !(bool)value;
            }
            return true;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation undoes itself, so converting back reuses Convert. For example, true becomes
            // false and then true again.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
