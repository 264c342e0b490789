/*
 * Base class that lets a WPF value converter be written directly in XAML as a markup extension.
 * ProvideValue returns one cached instance of the concrete converter type T instead of the markup
 * object itself.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Converters
{
    public abstract class ConverterMarkupExtension<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        /// <summary>
        /// Static in a generic class, so each closed type gets its own field: every converter class
        /// T caches one instance, created on the first ProvideValue call.
        /// </summary>
        private static T _converter;

        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        public abstract object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }
    }
}
