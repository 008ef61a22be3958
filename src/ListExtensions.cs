public static class ListExtensions {
   public static ItemCollection<_T> CloneItems<_T>(ItemCollection<_T> items)
   where _T : ICombinable<_T> {
      ItemCollection<_T> result = new ItemCollection<_T>();
      // Each item is copied through Combine with null, so the result holds new items rather than
      // shared ones.
      foreach (_T item in items) {
         result.Add(item.Combine(null));
      }
      return result;
   }
}
