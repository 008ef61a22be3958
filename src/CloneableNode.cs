/*
 * Clone returns whatever the subclass's Combine produces when given null.
 */
using System;

public abstract class CloneableNode<T> : ICombinable<T>, ICloneable
{
    public abstract T Combine(ICombinable<T> other);

    public object Clone()
    {
        return this.Combine(null);
    }
}
