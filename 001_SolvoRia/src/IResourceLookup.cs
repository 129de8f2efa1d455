/*
 * Memoizes a three-argument factory by caching its results in a MemoCache keyed on a MemoTripleKey
 * of the arguments. Invalidate removes one entry, so the next Get recomputes it.
 */
using System;
// ReSharper disable TooWideLocalVariableScope

sealed internal class IResourceLookup<T0,T1,T2,T3>
{
  MemoCache<MemoTripleKey<T0,T1,T2>,T3> cache;
  readonly Func<T0,T1,T2,T3> factory;
  internal IResourceLookup(Func<T0,T1,T2,T3> factory)
  {
    cache=new MemoCache<MemoTripleKey<T0,T1,T2>,T3>(Compute);
    this.factory=factory;
  }

  internal T3 Get(T0 first,T1 second,T2 third)
  {
    return cache.GetOrCreate(new MemoTripleKey<T0,T1,T2>(first,second,third));
  }

  internal void Invalidate(T0 first,T1 second,T2 third)
  {
    cache.Remove(new MemoTripleKey<T0,T1,T2>(first,second,third));
  }

  T3 Compute(MemoTripleKey<T0,T1,T2> key)
  {
    return factory(key.First,key.Second,key.Third);
  }
}
