/*
 * Loads thumbnail or icon images for items, backed by two lazily opened disk caches under the
 * local application data folder. One cache is keyed by an item's shortcut file path and the other
 * by file extension. LoadImage checks the path cache, then LoadImageFromSource walks candidate
 * paths through DecodeFile, which tries a shell thumbnail, a basic icon and then the helper
 * process. LoadFromPath serves type icons by extension and uses a fixed key for folders.
 */
using System;
using System.Windows.Media;
using System.IO;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows;
using SolvoRia.IPC;

#region ImageLoader
static class ImageLoader
{
	static readonly Lazy<string> CheminDossier;
	static readonly Lazy<DiskCache> _BdCache;
	static readonly Lazy<string> CheminDossierIcônesTypes;
	static readonly Lazy<DiskCache> _BdCacheIcônesTypes;

	static ImageLoader()
	{
		// Null when the data folder could not be created, which leaves the cache null and turns
		// caching off.
		CheminDossier = new Lazy<string>(() => FileSystemHelper.localAppDataFolder == null || FileSystemHelper.localAppDataFolder.Value == null ? null : System.IO.Path.Combine(FileSystemHelper.localAppDataFolder.Value, "Cache"));
		_BdCache = new Lazy<DiskCache>(() => CheminDossier.Value == null ? null : new DiskCache(CheminDossier.Value, false));
		CheminDossierIcônesTypes = new Lazy<string>(() => FileSystemHelper.localAppDataFolder == null || FileSystemHelper.localAppDataFolder.Value == null ? null : System.IO.Path.Combine(FileSystemHelper.localAppDataFolder.Value, "Aspect Miniature de Fichiers\\Cache"));
		_BdCacheIcônesTypes = new Lazy<DiskCache>(() => CheminDossierIcônesTypes.Value == null ? null : new DiskCache(CheminDossierIcônesTypes.Value, false));
	}

	#region Charger vignette en ImageSource
	internal static IconImage LoadImage(ImageRequest item, int largeur, int hauteur)
	{
		if (string.IsNullOrEmpty(item.ShortcutFilePath()))
			return null;
		IconImage ret = null;
		DiskCache BdCache = _BdCache.Value;
		if (BdCache != null)
		{
			byte[] octets;
			bool trouvé = BdCache.TryGet(item.ShortcutFilePath(), out octets);
			if (trouvé)
				return new IconImage(octets);
		}

		bool bonneQualité = false;
		ret = LoadImageFromSource(item, largeur, hauteur, out bonneQualité);
		if (ret == null)
			return null;

		//Début Ajout du fichier dans le cache
		if (bonneQualité && BdCache != null)
			BdCache.Set(item.ShortcutFilePath(), ret.GetBytes());
		//Fin Ajout
		return ret;
	}

	/// <summary>
	/// Tries sources in a fixed order: icon location first for file requests, then the target for
	/// URL and template items, then the listed file itself, then icon location for other items,
	/// then the target. The first non-null result wins.
	/// </summary>
	internal static IconImage LoadImageFromSource(ImageRequest item, int largeur, int hauteur, out bool bonneQualité)
	{
		IconImage ret;
		bool mauvaiseQualité;
		if (item is FileImageRequest)
		{
			string emplacementIcône = item.IconLocation();
			if (emplacementIcône != null)
			{
				ret = DecodeFile(emplacementIcône, largeur, hauteur, out mauvaiseQualité, item.IconIndex(), true, true);
				if (ret != null) { bonneQualité = !mauvaiseQualité; return ret; }
			}
		}
		if (item is UrlImageRequest || item is TemplateCommand)
		{
			ret = DecodeFile(item.TargetPath(), largeur, hauteur, out mauvaiseQualité, 0, true, false);
			if (ret != null) { bonneQualité = !mauvaiseQualité; return ret; }
		}
		ret = DecodeFile(item.ShortcutFilePath(), largeur, hauteur, out mauvaiseQualité, 0, true, false);
		if (ret != null) { bonneQualité = !mauvaiseQualité; return ret; }
		if (!(item is FileImageRequest))
		{
			string emplacementIcône = item.IconLocation();
			if (emplacementIcône != null)
			{
				ret = DecodeFile(emplacementIcône, largeur, hauteur, out mauvaiseQualité, item.IconIndex(), true, true);
				if (ret != null) { bonneQualité = !mauvaiseQualité; return ret; }
			}
		}
		ret = DecodeFile(item.TargetPath(), largeur, hauteur, out mauvaiseQualité, item.IconIndex(), true, true);
		if (ret != null) { bonneQualité = !mauvaiseQualité; return ret; }
		// Every decode failed, so the result comes from an icon handle for the shortcut file and
		// is always treated as low quality.
		bonneQualité = false;
		return ImageDecoder.LoadIconHandle(item.ShortcutFilePath());
	}
	/// <summary>
	/// Tries the shell thumbnail, then, if essayerIcôneBasique, a basic icon, then, if reqSolvoRia,
	/// the helper process. mauvaiseQualité starts true and is cleared only by a shell thumbnail or
	/// a good helper result.
	/// </summary>
	internal static IconImage DecodeFile(string nomFichierPourExtensions, int largeur, int hauteur, out bool mauvaiseQualité, int indexIcône, bool reqSolvoRia, bool essayerIcôneBasique)
	{
		mauvaiseQualité = true;
		// Only a definite false from CheckExists stops here; an unknown (null) answer lets
		// decoding go on.
		if (string.IsNullOrEmpty(nomFichierPourExtensions) || FileSystemHelper.CheckExists(nomFichierPourExtensions, true, true) == false)
			return null;

		//Lecture miniature normal
		IconImage ret = null;
		try
		{
			// The ShellThumbnail constructor sets mauvaiseQualité through its out parameter.
			// Exceptions in this step are swallowed so the next source is tried.
			using (ShellThumbnail miniature = new ShellThumbnail(nomFichierPourExtensions, largeur, hauteur, out mauvaiseQualité, indexIcône))
			{
				if (miniature.GetThumbnail() != null)
				{
					ret = new IconImage(miniature.GetThumbnail());
					mauvaiseQualité = false;
				}
			}
		}
		catch { }

		//Lecture miniature basique
		if (ret == null)
		{
			if (essayerIcôneBasique)
			{
				try
				{
					ret = IconImage.LoadFromPath(nomFichierPourExtensions); mauvaiseQualité = true;
				}
				catch { }
			}
		}

		//Alp
		if (ret == null)
		{
			if (reqSolvoRia)
			{
				// Instance.Value is null on a 32-bit system, which skips the helper.
				ThumbnailIpcClient client = ThumbnailIpcClient.Instance.Value;
				if (client != null)
				{
					RetourFonction1 retour = client.GetThumbnail(nomFichierPourExtensions, largeur, hauteur);
					if (retour.OctetsImage != null)
					{
						ret = new IconImage(retour.OctetsImage);
						mauvaiseQualité = !retour.BonneQualitéParMiniature;
					}
				}
			}
		}
		return ret;
	}

	internal static IconImage LoadFromPath(string nomPourExtensions, int largeur, int hauteur, string nomPourExtensions2)
	{
		if (string.IsNullOrEmpty(nomPourExtensions))
			return null;
		string ext = System.IO.Path.GetExtension(nomPourExtensions);
		bool dossier = false;

		// A name with no extension counts only if it is an existing folder, which is keyed by the
		// fixed "<DOSSIER>" text; anything else returns null.
		if (string.IsNullOrEmpty(ext))
		{
			if (Directory.Exists(nomPourExtensions))
			{
				dossier = true;
				ext = "<DOSSIER>";
			}
			else
				return null;
		}

		IconImage ret = null;
		bool trouvé = false;
		DiskCache BdCacheIcônesTypes = _BdCacheIcônesTypes.Value;
		if (BdCacheIcônesTypes != null)
		{
			byte[] octets;
			trouvé = BdCacheIcônesTypes.TryGet(ext, out octets);
			if (trouvé)
				return new IconImage(octets);
		}

		// Folders skip the extension lookup and the icon from the first name, so only the second
		// name can supply their icon.
		if (ret == null && !dossier)
		{
			ret = ImageDecoder.ResolveExtensionIcon(ext);
		}
		if (ret == null && !dossier)
		{
			ret = ImageDecoder.LoadIconHandle(nomPourExtensions);
		}
		if (ret == null && nomPourExtensions2 != null)
		{
			ret = ImageDecoder.LoadIconHandle(nomPourExtensions2);
		}

		if (ret == null)
			return null;

		//Début Ajout du fichier dans le cache
		if (!trouvé && BdCacheIcônesTypes != null)
			BdCacheIcônesTypes.Set(ext, ret.GetBytes());
		//Fin Ajout
		return ret;
	}
	#endregion
}
#endregion ImageLoader

#region ClassesDivers
sealed class ValueRange
{
	public int Count;
	public double Minimum;
	public double Maximum;

	/// <summary>
	/// Shows Count and Minimum, each after a resolved label.
	/// </summary>
	public override string ToString()
	{
		return StringResources.ResolveString(916784077) + this.Count + StringResources.ResolveString(916783137) + Minimum;
	}
}
#endregion
