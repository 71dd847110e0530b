/*
 * WPF value converter that shows the bound element only when its value has visible text; values
 * that are null, or whose ToString gives empty or whitespace-only text, hide it.
 */
namespace Toolkit.Windows
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class BlankInVisibiiltyConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || String.IsNullOrWhiteSpace(value.ToString()))
            {
                // Hidden keeps the element's layout space, so surrounding elements don't move when
                // it disappears.
                return Visibility.Hidden;
            }   //  if
            else
            {
                return Visibility.Visible;
            }   //  else
        }   //  func: Convert

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }   //  func: ConvertBack
    }   //  class: BlankInVisibiiltyConverter
}
