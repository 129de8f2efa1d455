using System;

/// <summary>
///     Représente la formule de récupération de données.
/// </summary>
/// <typeparam name="T0">Type des arguments.</typeparam>
internal delegate object ElementCallback<T0>(T0 args, ITreeContainer arg1);
