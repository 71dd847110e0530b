using System;
using System.Globalization;
using System.Windows.Data;

namespace Toolkit
{
	/// <summary>
	/// Maps true and false to the two values given, and those values back to a bool.
	/// </summary>
	public class BooleanConverter<T> : IValueConverter
	{
		private readonly T True;
		private readonly T False;

		public BooleanConverter(T trueValue, T falseValue)
		{
			True = trueValue;
			False = falseValue;
		}

		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is bool && (bool)value ? True : False;
		}

		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is T && Equals((T)value, True);
		}
	}
}
