/*
 * Value converter that maps a bool to one of two packed image resources, dark for true and gray
 * for false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace mset.NSConverters
{
    public class CopyableToIconConverter : IValueConverter
    {
        /// <summary>
        /// A null or non-bool value throws on the unboxing cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? new BitmapImage(new Uri(@"pack://application:,,,/mset;component/Resources/up-dark.png", UriKind.RelativeOrAbsolute))
                               : new BitmapImage(new Uri(@"pack://application:,,,/mset;component/Resources/up-gray.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
