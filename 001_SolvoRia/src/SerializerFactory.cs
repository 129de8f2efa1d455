/*
 * Picks, for key type T0, the byte codec and fixed key width that IndexBase uses, by comparing
 * typeof(T0) against the supported primitive types. A type not listed gets a null codec and a key
 * size of 4. String keys take the caller's requested size instead of a fixed width.
 */
using System;

sealed internal class SerializerFactory<T0>
{
  public static IByteCodec<T0> CreateSerializer()
  {
    Type type=typeof(T0);
    if (type==typeof(int))
    {
      return (IByteCodec<T0>)(object)new IntCodec<T0>();
    }

    if (type==typeof(uint))
    {
      return (IByteCodec<T0>)(object)new UInt32Serializer<T0>();
    }

    if (type==typeof(long))
    {
      return (IByteCodec<T0>)(object)new Int64Serializer<T0>();
    }

    if (type==typeof(Guid))
    {
      return (IByteCodec<T0>)(object)new GuidSerializer<T0>();
    }

    if (type==typeof(string))
    {
      return (IByteCodec<T0>)(object)new StringSerializer<T0>();
    }

    if (type==typeof(DateTime))
    {
      return (IByteCodec<T0>)(object)new DateTimeSerializer<T0>();
    }

    if (type==typeof(decimal))
    {
      return (IByteCodec<T0>)(object)new DecimalConverter<T0>();
    }

    if (type==typeof(short))
    {
      return (IByteCodec<T0>)(object)new Int16Serializer<T0>();
    }

    if (type==typeof(float))
    {
      return (IByteCodec<T0>)(object)new SingleSerializer<T0>();
    }

    if (type==typeof(byte))
    {
      return (IByteCodec<T0>)(object)new ByteArrayHelper<T0>();
    }

    if (type==typeof(double))
    {
      return (IByteCodec<T0>)(object)new DoubleConverter<T0>();
    }

    return null;
  }

  public static byte GetKeySize(byte stringKeySize)
  {
    // 4 is the fallback width. The checks are separate ifs, but T0 equals at most one of the
    // listed types, so at most one assignment runs.
    byte size=4;
    Type type=typeof(T0);
    if (type==typeof(int))
    {
      size=4;
    }

    if (type==typeof(uint))
    {
      size=4;
    }

    if (type==typeof(long))
    {
      size=8;
    }

    if (type==typeof(Guid))
    {
      size=16;
    }

    if (type==typeof(DateTime))
    {
      size=8;
    }

    if (type==typeof(decimal))
    {
      size=16;
    }

    if (type==typeof(float))
    {
      size=4;
    }

    if (type==typeof(short))
    {
      size=2;
    }

    if (type==typeof(string))
    {
      size=stringKeySize;
    }

    if (type==typeof(byte))
    {
      size=1;
    }

    if (type==typeof(double))
    {
      size=8;
    }

    return size;
  }

  internal static object GetDefaultValue()
  {
    Type type=typeof(T0);
    if (type==typeof(string))
    {
      // Strings default to empty rather than null; every other type gets default(T0), such as 0 or
      // Guid.Empty.
      return string.Empty;
    }

    return default(T0);
  }
}
