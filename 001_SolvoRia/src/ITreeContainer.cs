/// <summary>
/// Declares attaching, flagged inserting and detaching of child containers.
/// </summary>
internal interface ITreeContainer
{
	void Attach(ITreeContainer item);

	void Insert(ITreeContainer item, bool value);

	void Detach(ITreeContainer item);
}
