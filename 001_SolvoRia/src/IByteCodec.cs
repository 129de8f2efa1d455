/// <summary>Conversion binaire d'un élément.</summary>
/// <typeparam name="T0">Type de l'élément.</typeparam>
internal interface IByteCodec<T0>
{
	/// <summary>
	/// The result must be readable by Deserialize over the same range of bytes.
	/// </summary>
	byte[] Serialize(T0 item);

	/// <summary>
	/// Reads count bytes starting at offset, not the whole array.
	/// </summary>
	T0 Deserialize(byte[] data, int offset, int count);
}
