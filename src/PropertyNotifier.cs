using System.ComponentModel;
using System.Reflection;
using net.obrenor.Sys;

/// <summary>
/// Raises PropertyChanged on behalf of an object.
/// </summary>
public static class PropertyNotifier
{
    /// <summary>
    /// For a class with a field-like PropertyChanged event, whose delegate the compiler keeps in a
    /// private field of the same name.
    /// </summary>
    public static void RaiseViaEventField(object sender, string propertyName)
    {
        PropertyChangedEventHandler handler = (PropertyChangedEventHandler)sender.GetType()
            .GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sender);
        handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// For NotifyPropertyChanged subclasses.
    /// </summary>
    public static void Raise(object sender, string propertyName)
    {
        ((NotifyPropertyChanged)sender).RaisePropertyChanged(propertyName);
    }
}
