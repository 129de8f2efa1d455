/*
 * Declares an obsolete delegate that turns a T0 input into an object.
 */
using System;

[Obsolete("Utiliser l'équivalent dans l'espace de nom 'ZaldaVik.VariablesDépendantes'")]
internal delegate object Converter<T0>(T0 input);
