/*
 * Memoizes a two-argument factory. Results are cached in a MemoCache keyed by a Pair of both
 * arguments and are computed through Compute on first request. Invalidate drops one entry, so the
 * next Get calls the factory again.
 */
using System;
// ReSharper disable TooWideLocalVariableScope

sealed internal class IConstructorMessageLookup<T0,T1,T2>
{
  MemoCache<Pair<T0,T1>,T2> cache;
  readonly Func<T0,T1,T2> factory;
  internal IConstructorMessageLookup(Func<T0,T1,T2> factory)
  {
    cache=new MemoCache<Pair<T0,T1>,T2>(Compute);
    this.factory=factory;
  }

  internal IDictionaryStore<Pair<T0,T1>,T2> GetCache()
  {
    return cache.AsReadOnly();
  }

  internal T2 Get(T0 first,T1 second)
  {
    return cache.GetOrCreate(new Pair<T0,T1>(first,second));
  }

  internal Optional<T2> GetLazy(T0 first,T1 second)
  {
    return cache.GetOrCreateWithStatus(new Pair<T0,T1>(first,second));
  }

  internal void Invalidate(T0 first,T1 second)
  {
    cache.Remove(new Pair<T0,T1>(first,second));
  }

  T2 Compute(Pair<T0,T1> key)
  {
    return factory(key.First,key.Second);
  }
}
