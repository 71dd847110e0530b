/*
 * Adds INotifyPropertyChanged to Alerter; OnPropertyChanged raises one event per name passed, in
 * order, and raises nothing when no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Toolkit
{
	public class NotifyBase : Alerter, INotifyPropertyChanged
	{
		protected NotifyBase() : base()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(params string[] prop_names)
		{
			if (PropertyChanged != null)
				foreach (var item in prop_names)
					PropertyChanged(this, new PropertyChangedEventArgs(item));
		}
	}
}
