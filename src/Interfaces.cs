/*
 * Declares contracts only, with no implementations: byte streams, enumerators split into a
 * non-generic core plus a typed Current, disposable cursors and sources, indexed collections with
 * by-reference access, and small one-method converters, consumers, operators and comparers.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

public interface ICombinable<T0> : ICloneable
{
    T0 Combine(ICombinable<T0> other);
}

public interface IBinaryStream
{
    string GetName();
    int GetPosition();
    int GetLength();
    void WriteByte(byte value);
    void Write(byte[] buffer, int offset, int count);
    int Read(byte[] buffer, int count);
    void Flush();
}

interface IEnumeratorCore
{
    bool MoveNext();
    object Current();
    void Reset();
}

interface IReleasable
{
    void Release();
}

/// <summary>
/// The in modifier makes this contravariant, so an IConsumer&lt;object&gt; can be passed where an
/// IConsumer&lt;string&gt; is expected.
/// </summary>
public interface IConsumer<in T0>
{
    void Accept(T0 item);
}

interface IEnumeratorProvider
{
    IEnumeratorCore ProvideEnumerator();
}

public interface IIndexedCollection<T0>
{
    int Count();
    T0 ItemAt(int index);
    void SetItemAt(int index, T0 item);
    /// <summary>
    /// Returns a reference into storage, so callers can change an item in place without SetItemAt.
    /// </summary>
    ref T0 RefItemAt(int index);
    ref T0 RefCurrent();
}

interface IEnumerableCollection<T0> : IEnumeratorProvider
{
    ICurrentEnumerator<T0> GetEnumerator();
}

public interface IAsyncProcessor
{
    Task ExecuteAsync(CancellationToken cancellationToken);
}

public interface IConverter<TInput, TOutput>
{
    TOutput Convert(TInput input);
}

public interface IDisposableSource<T0> : IDisposableCursor, IDisposable
{
    T0 Acquire();
}

public interface IDisposableCursor : IDisposable
{
    void Close();
    bool TryAdvance();
}

interface ICurrentEnumerator<T0> : IEnumeratorCore, IReleasable
{
    /// <summary>
    /// This typed Current hides IEnumeratorCore.Current, which has the same empty parameter list,
    /// so an implementer must supply both and at least one explicitly.
    /// </summary>
    [SpecialName]
    T0 Current();
}

public interface IBinaryOperator<T0>
{
    T0 Aggregate(T0 left, T0 right);
}

public interface ICloneableNode
{
    ICloneableNode CloneNode();
    void Link(ICloneableNode node);
}

public interface IKeyComparer<T0>
{
    int Compare(T0 key);
}
