/// <summary>
/// New contents for a list (CallbackList.SetContents): an array of the list's item type.
/// </summary>
public sealed class ListContents
{
    public System.Array Items;
}
