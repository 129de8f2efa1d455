using System;

/// <summary>
///     Formule de récupération de données sans paramètre.
/// </summary>
/// <typeparam name="T0">Type de la valeur.</typeparam>
[Obsolete("Utiliser l'équivalent dans l'espace de nom 'ZaldaVik.VariablesDépendantes'")]
internal delegate T0 LegacyValueProvider<T0>();
