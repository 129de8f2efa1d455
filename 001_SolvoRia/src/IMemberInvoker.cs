internal interface IMemberInvoker
{
	/// <summary>
	/// All raise methods take the sender and an argument array as for a reflected event.
	/// </summary>
	void RaiseChanged(object sender, object[] args);

	void RaiseChanging(object sender, object[] args);

	void RaiseAdded(object sender, object[] args);

	void RaiseRemoved(object sender, object[] args);

	void RaiseReset(object sender, object[] args);
}
