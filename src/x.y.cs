namespace x
{
    /// <summary>
    /// New contents for a list (CallbackList.bhj): an array of the list's item type.
    /// </summary>
    public sealed class y
    {
        public System.Array Items;
    }
}
