/*
 * Implements INotifyPropertyChanged with a hand-written event whose add and remove need no lock,
 * plus RaisePropertyChanged so code in the same assembly can signal a change by property name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace net.obrenor.Sys
{
	public class NotifyPropertyChanged : INotifyPropertyChanged
	{
		PropertyChangedEventHandler _PropertyChanged;
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler current = _PropertyChanged;
				PropertyChangedEventHandler snapshot;
				// If another thread changed the field after the snapshot was taken,
				// CompareExchange returns that newer value and the combine is retried on it, so no
				// concurrent subscription is lost.
				do
				{
					snapshot = current;
					PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(snapshot, value);
					current = Interlocked.CompareExchange(ref _PropertyChanged, updated, snapshot);
				}
				while (current != snapshot);
			}
			remove
			{
				PropertyChangedEventHandler current = _PropertyChanged;
				PropertyChangedEventHandler snapshot;
				do
				{
					snapshot = current;
					PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(snapshot, value);
					current = Interlocked.CompareExchange(ref _PropertyChanged, updated, snapshot);
				}
				while (current != snapshot);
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
