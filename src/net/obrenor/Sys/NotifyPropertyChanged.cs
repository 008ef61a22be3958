using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace net.obrenor.Sys
{
	public class NotifyPropertyChanged : INotifyPropertyChanged
	{
		PropertyChangedEventHandler _PropertyChanged;
		/// <summary>
		/// Lock-free subscription: Combine or Remove builds a new delegate, and CompareExchange
		/// installs it only if the field still holds the snapshot just read.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler propertyChangedEventHandler = _PropertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange(ref _PropertyChanged, value2, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove
			{
				PropertyChangedEventHandler propertyChangedEventHandler = _PropertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange(ref _PropertyChanged, value2, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
		}

		/// <summary>
		/// Calls the subscribers read at this moment.
		/// </summary>
		internal void RaisePropertyChanged(string propertyName)
		{
			_PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
