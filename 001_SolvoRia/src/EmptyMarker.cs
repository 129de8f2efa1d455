/// <summary>
/// Declares a sealed class with no members, so its instances carry only their type and identity.
/// </summary>
internal sealed class EmptyMarker
{
}
