/*
 * Passes Collapsed, then Visible, to the BooleanConverter base constructor.
 */
using System.Windows;

namespace Toolkit
{
	public class BooleanToCollapsedConverter : BooleanConverter<Visibility>
	{
		public BooleanToCollapsedConverter() :
			base(Visibility.Collapsed, Visibility.Visible)
		{ }
	}
}
