/*
 * Keeps one lazily created T per thread, since the field is ThreadStatic, built with T's
 * parameterless constructor.
 */
using System;

public static class SingletonHolder<T>
where T : new() {
   [ThreadStatic]
   private static T instance;

   public static T GetOrCreate() {
      if ((object)SingletonHolder<T>.instance == null)
         SingletonHolder<T>.instance = new T();

      return SingletonHolder<T>.instance;
   }
}
