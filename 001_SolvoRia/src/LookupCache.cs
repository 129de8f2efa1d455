/*
 * Factory for a lookup cache. The constructor is private, so the only instances are the two nested
 * kinds, chosen by Create: PathCache when a path is given, otherwise DictionaryCache with the
 * given starting capacity.
 */
using System;
using System.Collections.Generic;
using System.IO;

class LookupCache<T0, T1>
{
	private LookupCache()
	{
	}

	internal static LookupCache<T0, T1> Create(string chemin, int capacité)
	{
		if (chemin != null)
			return new PathCache<T0, T1>(chemin, capacité);
		return new DictionaryCache<T0, T1>(capacité);
	}

	private sealed class DictionaryCache<T2, T3> : LookupCache<T2, T3>
	{
		private readonly Dictionary<T2, T3> dictionnaire;

		internal DictionaryCache(int capacité = 0)
		{
			dictionnaire = new Dictionary<T2, T3>(capacité);
		}
	}

	private sealed class PathCache<T2, T3> : LookupCache<T2, T3>
	{
		private readonly Lazy<string> chemin;

		internal PathCache(string fichier, int capacité = 0)
		{
			if (fichier == null)
				throw new ArgumentNullException();
			string cheminComplet = Path.GetFullPath(fichier);
			// A relative path, detected by its full form differing from the given text, is
			// resolved lazily under the local application data folder; an absolute path is kept as
			// given.
			if (!Matcher.EqualsIgnoreCase(cheminComplet, fichier))
				chemin = new Lazy<string>(() => Path.Combine(FileSystemHelper.localAppDataFolder.Value, fichier));
			else
				chemin = new Lazy<string>(() => fichier);
		}

		internal string GetPath()
		{
			if (chemin == null)
				return null;
			return chemin.Value;
		}
	}
}
