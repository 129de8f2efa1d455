using System;

/// <summary>Représente une opération de récupération d'une valeur.</summary>
/// <typeparam name="T0">Type de la valeur.</typeparam>
internal delegate T0 DeferredValue<T0>();
