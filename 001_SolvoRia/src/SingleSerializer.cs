/*
 * Codec for float keys that converts through BitConverter, so the bytes follow the machine's byte
 * order.
 */
using System;

sealed internal class SingleSerializer<T0>:IByteCodec<float>
{
  public byte[] Serialize(float value)
  {
    return BitConverter.GetBytes(value);
  }

  public float Deserialize(byte[] bytes,int offset,int length)
  {
    return BitConverter.ToSingle(bytes,offset);
  }
}
