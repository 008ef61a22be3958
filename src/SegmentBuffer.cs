/// <summary>
/// Reads and writes frames of unmanaged items through a moving Position over a segment.
/// </summary>
public sealed class SegmentBuffer<[System.Runtime.CompilerServices.IsUnmanaged] T> where T:unmanaged {
  /// <summary>read position
  ///</summary>
  public int Position;
  
	
  public CallbackList<T> buffer = new CallbackList<T>();
  public SegmentBuffer(Segment<T> segment) {
    buffer=new CallbackList<T>(){Window=segment};
    Position = 0; 
  }
  public SegmentBuffer(){
  }
  
  
  
  ///<summary>framesize
  ///</summary>
  /// <returns>frame size
  ///</returns>
  public int GetLength() {
    return buffer.Count();
  }
    
    
  ///<summary>available items
  ///</summary>
  /// <returns>available items
  ///</returns>
  public int GetRemaining() {
    // Items between Position and the end; it becomes negative if Position passes the length.
    return  buffer.Count() - Position;
  }
  /// <summary>reset the position to zero.
  ///</summary>
  /// <param name="contents"></param>
  public void ResetWith(ListContents contents) {
    buffer.SetContents(contents);
    
    Position = 0;
  }
    
    
  public unsafe void WriteFromSegment<Ex>(Segment<T> source) where Ex:System.Exception,new(){
    fixed(T *pt=&source.RefCurrent())
    {
      WriteFrom<Ex>(new NativeBuffer<T> (pt,source.Count()));
    }
  }
  
  public unsafe void WriteFrom<Ex>(NativeBuffer<T> source) where Ex:System.Exception,new() {
    var len=source.Count;
    Segment<T> segment=Take<Ex>(len);
    fixed(T *pt=&segment.RefCurrent())
    {
      // The destination size is given as long.MaxValue, so the only bound is the earlier Take,
      // which throws Ex when too few items remain.
      System.Buffer.MemoryCopy(source.Start, pt, long.MaxValue, len * TypeSize<T>.Size);
    }
    return ;}
    
    
  /// <summary>
  /// incrementally adjusts position
  ///</summary>
  public void Advance(int count) {
    // When Position passes the current length, the buffer is asked to grow by count.
    Position += count;
    if (   Position   >   GetLength()  ){
      buffer.Grow(    count     );
    }
  }
  
  public void EnsureRoom(int count) {
    buffer.EnsureLength(   Position + count)    ;
  }
  
  public unsafe void Pull(NativeBuffer<T> source) {
    var count=source.Count;
    Segment<T> segment=Reserve(count);

    fixed(T *pt=&segment.RefCurrent())
    {
      source.CopyTo(pt);
    }
  }
  
  /// <summary>
  /// Advances first, which may grow the buffer, then returns the count-item window that began at the
  /// old Position.
  /// </summary>
  public Segment<T> Reserve(int count) {
    var pos=Position;
    Advance(count);
    
    var result=buffer.Window;
    result.Start+=pos;
    result.End=result.Start + count;
    return result;
  }

  public Segment<T> Claim(int count) {
    var pos=Position;
    
    EnsureRoom(count);
    
    var result=buffer.Window;
    result.Start+=pos;
    result.End=result.Start + count;
    return result;}
  
  public Segment<T> TakeUpTo<Ex>(int count) where Ex:System.Exception,new(){

    var left=GetRemaining();

    // Clamps the request to what remains. Example: 10 remaining, asking for 25, takes 10.
    return  this.Take<Ex>(  count>left?left : count );}
    
  public Segment<T> TakeAvailable(){
    return this.Take<System.Exception>(GetRemaining());
  }
  
  public Segment<T> PeekUpTo<Ex>(int count) where Ex:System.Exception,new(){
    var left=GetRemaining();
    
    return  Peek<Ex>(count>left?left : count );
  }
  
  
  
  ///<summary>fixed length chunk
  ///</summary>
  /// <param name="count">length of expected frame</param>
  /// <typeparam name="Ex">exception to raise</typeparam>
  /// <returns></returns>
  public Segment<T> Take<Ex>(int count) where Ex:System.Exception,new(){
    var result=Peek<Ex>(count);
    Position += count;
    
    return  result;}
    
    
  /// <summary>
  /// Throws Ex when fewer than count items remain and leaves Position unchanged; Take then advances by
  /// count.
  /// </summary>
  public Segment<T> Peek<Ex>(int count) where Ex:System.Exception,new(){
    if(GetRemaining()<count){throw new Ex();}

    
    var result=buffer.Window;
    result.Start+=Position;
    result.End=result.Start + count;
    return result;
  }

  /// <summary>
  /// Advances before writing, so the item lands at the old Position.
  /// </summary>
  public void Push(T item){  Advance(1);  buffer.SetItemAt(Position-1, item);}

  
  
  
  /// <summary>
  /// reads a single item
  ///</summary>
  /// <typeparam name="E"></typeparam>
  /// <returns></returns>
  public T ReadItem<E>()  where E:System.Exception,new(){
    
    if(Position>=buffer.Count()) {
      throw new E();
    }
    // Position moves forward only after the bounds check has passed.
    return buffer.ItemAt(Position++);}

  
  public Segment<T> TakeCopy<Ex>(int count)  where Ex:System.Exception,new(){
    return this.Take<Ex>(count).Combine(null)   ;
  }
  
  /// <summary>
  /// read rest of frame.  Possibly empty.
  ///</summary>
  /// <typeparam name="Ex"></typeparam>
  /// <returns></returns>
  public Segment<T> TakeRemaining<Ex>()  where Ex:System.Exception,new(){
    // Takes everything after Position, which may be nothing, and returns it through Combine(null).
    return this.Take<Ex>(  this.buffer.Count() - this.Position).Combine(null);
  }
}
