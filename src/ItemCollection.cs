/// <summary>
/// A plain list of items (Add and enumeration).
/// </summary>
public class ItemCollection<T> : System.Collections.ObjectModel.Collection<T>
{
}
