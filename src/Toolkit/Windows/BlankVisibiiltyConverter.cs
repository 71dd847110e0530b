/*
 * WPF value converter that is the inverse of BlankInVisibiiltyConverter: the element is visible
 * only when the value is null or its ToString gives empty or whitespace-only text.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Toolkit.Windows
{
    public class BlankVisibiiltyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
            {
                return Visibility.Visible;
            }   //  if
            else
            {
                return Visibility.Hidden;
            }   //  else
        }   //  func: Convert

        /// <summary>
        /// Binding back to the source is not supported; null is returned for any value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }   //  func: ConvertBack
    }   //  class: BlankVisibiiltyConverter
}
