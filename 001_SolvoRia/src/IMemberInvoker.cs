internal interface IMemberInvoker
{
	/// <summary>
	/// Each method logs its first argument as the message and the array as its details.
	/// </summary>
	void RaiseChanged(object sender, object[] args);

	void RaiseChanging(object sender, object[] args);

	void RaiseAdded(object sender, object[] args);

	void RaiseRemoved(object sender, object[] args);

	void RaiseReset(object sender, object[] args);
}
