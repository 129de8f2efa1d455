using System;

/// <summary>
///     Formule de récupération de données sans paramètre.
/// </summary>
/// <typeparam name="T0">Type de la valeur.</typeparam>
public delegate T0 ValueProvider<T0>();
