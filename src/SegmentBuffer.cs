using ix=System.Int32;

/// <summary>
/// Reads and writes frames of unmanaged items through a moving Position over a segment.
/// </summary>
public sealed class SegmentBuffer<[Unmanaged] T0> where T0:unmanaged {
  /// <summary>read position
  ///</summary>
  public ix Position;
  
	
  public CallbackList<T0> buffer = new CallbackList<T0>();
  public SegmentBuffer(Segment<T0> bx) {
    buffer=new CallbackList<T0>(){Window=bx};
    Position = 0; 
  }
  public SegmentBuffer(){
  }
  
  
  
  ///<summary>framesize
  ///</summary>
  /// <returns>frame size
  ///</returns>
  public ix GetLength() {
    return buffer.Count();
  }
    
    
  ///<summary>available items
  ///</summary>
  /// <returns>available items
  ///</returns>
  public ix GetRemaining() {
    // Items between Position and the end; it becomes negative if Position passes the length.
    return  buffer.Count() - Position;
  }
  /// <summary>reset the position to zero.
  ///</summary>
  /// <param name="bwz"></param>
  public void ResetWith(ListContents bwz) {
    buffer.SetContents(bwz);
    
    Position = 0;
  }
    
    
  public unsafe void WriteFromPointer<Ex>(Segment<T0> bs) where Ex:System.Exception,new(){
    fixed(T0 *pt=&bs.RefCurrent())
    {
      WriteFrom<Ex>(new NativeBuffer<T0> (pt,bs.Count()));
    }
  }
  
  public unsafe void WriteFrom<Ex>(NativeBuffer<T0> bs) where Ex:System.Exception,new() {
    var len=bs.Count;
    Segment<T0> qs=Take<Ex>(len);
    fixed(T0 *pt=&qs.RefCurrent())
    {
      // The destination size is given as long.MaxValue, so the only bound is the earlier Take,
      // which throws Ex when too few items remain.
      System.Buffer.MemoryCopy(bs.Start, pt, long.MaxValue, (long)(len * TypeSize<T0>.Size));
    }
    return ;}
    
    
  /// <summary>
  /// incrementally adjusts position
  ///</summary>
  public void Advance(ix bh) {
    // When Position passes the current length, the buffer is asked to grow by bh.
    Position += bh;
    if (   Position   >   GetLength()  ){
      buffer.Grow(    bh     );
    }
  }
  
  public void Skip(ix bh) {
    buffer.EnsureLength(   Position + bh)    ;
  }
  
  public unsafe void Pull(NativeBuffer<T0> bgx) {
    var _sz=bgx.Count;
    Segment<T0> obj=Reserve(_sz);

    fixed(T0 *pt=&obj.RefCurrent())
    {
      bgx.CopyTo(pt);
    }
  }
  
  /// <summary>
  /// Advances first, which may grow the buffer, then returns the bh-item window that began at the
  /// old Position.
  /// </summary>
  public Segment<T0> Reserve(ix bh) {
    var pos=Position;
    Advance(bh);
    
    CallbackList<T0>  buf=buffer;

    var result=buf.Window;
    result.Start+=pos;
    result.End=result.Start + bh;
    return result;
  }

  public Segment<T0> Claim(ix bh) {
    var pos=Position;
    
    Skip(bh);
    
    CallbackList<T0> buf=buffer;

    var result=buf.Window;
    result.Start+=pos;
    result.End=result.Start + bh;
    return result;}
  
  public Segment<T0> TakeUpTo<Ex>(ix bh) where Ex:System.Exception,new(){

    var left=GetRemaining();

    // Clamps the request to what remains. Example: 10 remaining, asking for 25, takes 10.
    return  this.Take<Ex>(  bh>left?left : bh );}
    
  public Segment<T0> TakeAvailable(){
    return this.Take<System.Exception>(GetRemaining());
  }
  
  public Segment<T0> PeekUpTo<Ex>(ix bh) where Ex:System.Exception,new(){
    var left=GetRemaining();
    
    return  Peek<Ex>(bh>left?left : bh );
  }
  
  
  
  ///<summary>fixed length chunk
  ///</summary>
  /// <param name="bh">length of expected frame</param>
  /// <typeparam name="Ex">exception to raise</typeparam>
  /// <returns></returns>
  public Segment<T0> Take<Ex>(ix bh) where Ex:System.Exception,new(){
    var result=Peek<Ex>(bh);
    var _sz=Position + bh;
    
    Position = _sz;
    
    return  result;}
    
    
  /// <summary>
  /// Throws Ex when fewer than bh items remain and leaves Position unchanged; Take then advances by
  /// bh.
  /// </summary>
  public Segment<T0> Peek<Ex>(ix bh) where Ex:System.Exception,new(){
    if(GetRemaining()<bh){throw new Ex();}

    
    var result=buffer.Window;
    result.Start+=Position;
    result.End=result.Start + bh;
    return result;
  }

  /// <summary>
  /// Advances before writing, so the item lands at the old Position.
  /// </summary>
  public void Push(T0 bh){  Advance(1);  buffer.SetItemAt(Position-1, bh);}

  
  
  
  /// <summary>
  /// reads a single item
  ///</summary>
  /// <typeparam name="E"></typeparam>
  /// <returns></returns>
  public T0 ReadItem<E>()  where E:System.Exception,new(){
    
    if(Position>=buffer.Count()) {
      throw new E();
    }
    // Position moves forward only after the bounds check has passed.
    return buffer.ItemAt(Position++);}

  
  public Segment<T0> TakeCopy<Ex>(ix bh)  where Ex:System.Exception,new(){
    return this.Take<Ex>(bh).Combine(null)   ;
  }
  
  /// <summary>
  /// read rest of frame.  Possibly empty.
  ///</summary>
  /// <typeparam name="Ex"></typeparam>
  /// <returns></returns>
  public Segment<T0> TakeRemaining<Ex>()  where Ex:System.Exception,new(){
    // Takes everything after Position, which may be nothing, and returns it through Combine(null).
    return this.Take<Ex>(  this.buffer.Count() - this.Position).Combine(null);
  }
}
