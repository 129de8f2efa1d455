/// <summary>Récupère des chaînes de caractère formatées.</summary>
public interface IStringFormatter
{
	/// <summary>
	/// Placeholders follow the composite pattern {0}, {1}, and the numbered variants supply that
	/// many values.
	/// </summary>
	string Format(string phraseFormatée);

	string FormatWithArg(string phraseFormatée, object valeur0);

	string FormatWithTwoArgs(string phraseFormatée, object valeur0, object valeur1);

	string FormatWithThreeArgs(string phraseFormatée, object valeur0, object valeur1, object valeur2);

	/// <summary>Récupère une chaîne de caractère formatée.</summary>
	/// <param name="phraseFormatée">Chaîne de caractère à formater.</param>
	/// <param name="valeurs">Tableau de valeurs à disposer en fonction des placeholders <c>{0}</c>, <c>{1}</c>, <c>{...}</c>.</param>
	string FormatWithArgs(string phraseFormatée, object[] valeurs);

	/// <summary>
	/// These overloads take only string values, avoiding object arguments.
	/// </summary>
	string FormatStringsWithOne(string phraseFormatée, string valeur0);

	string FormatStringsWithTwo(string phraseFormatée, string valeur0, string valeur1);

	string FormatStringsWithThree(string phraseFormatée, string valeur0, string valeur1, string valeur2);

	string FormatStringArray(string phraseFormatée, string[] valeurs);
}
