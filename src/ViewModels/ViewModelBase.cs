/*
 * Base class for view models. It raises PropertyChanged through a local copy of the handler.
 */
using System;
using System.ComponentModel;

namespace ObvoTor.ViewModels
{
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged (String propertyName)
		{
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot cause a null invocation.
			PropertyChangedEventHandler h = this.PropertyChanged;
			if (h != null)
				h (this, new PropertyChangedEventArgs (propertyName));
		}
	}
}
