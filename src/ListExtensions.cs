/// <summary>
/// Builds a new ItemCollection holding, in the same order, the result of calling Combine(null) on
/// each item.
/// </summary>
public static class ListExtensions {
   public static ItemCollection<T> CloneItems<T>(ItemCollection<T> items)
   where T : ICombinable<T> {
      ItemCollection<T> result = new ItemCollection<T>();
      foreach (T item in items) {
         result.Add(item.Combine(null));
      }
      return result;
   }
}
