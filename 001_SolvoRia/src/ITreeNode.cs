/// <summary>Interface implémentant un double lien Sortant/Entrant.</summary>
internal interface ITreeNode
{
	/// <summary>
	/// Lien Suivant
	/// </summary>
	void SetNext(ITreeNode value);

	/// <summary>
	/// Signale que l'utilisateur est sur cet élément de la pile
	/// </summary>
	void SetSelected(bool value);

	/// <summary>
	/// Retire un lien Suivant
	/// </summary>
	void RemoveNext(ITreeNode value);
}
