/// <summary>
/// Two states for a serialized return value: null, or serialization failed.
/// </summary>
public enum SerializedReturnState
{
	Null,
	ErrorWhileSerializingReturnValue
}
