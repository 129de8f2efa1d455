/*
 * Client for a helper process reached through ServiceClient; function 0 fetches a file's text and
 * function 1 fetches a thumbnail. It works only on a 64-bit system, where Instance holds one
 * shared client. Elsewhere Instance is null and every call returns null or a default result.
 */
using System;
using SolvoRia.IPC;

#region ThumbnailIpcClient
sealed class ThumbnailIpcClient : ServiceClient
{
	static readonly bool Supported = Environment.Is64BitOperatingSystem;
	internal static readonly Lazy<ThumbnailIpcClient> Instance = new Lazy<ThumbnailIpcClient>(() => Supported ? new ThumbnailIpcClient() : null);
	internal ThumbnailIpcClient() : base(StringResources.ResolveString(916790263), true, "VellaNix.exe") { }

	internal string GetText(string cheminFichier, int numTexte)
	{
		if (!Supported)
			return null;
		return RequestText(new ParamètresFonction0 { NomFichier = cheminFichier, NuméroDeTexte = numTexte });
	}

	string RequestText(ParamètresFonction0 param)
	{
		if (Supported)
		{
			try
			{
				return this.Call<ParamètresFonction0, string>(0, param, null);
			}
			catch { }
		}
		return null;
	}

	internal RetourFonction1 GetThumbnail(string nomFichier, int largeur, int hauteur)
	{
		if (Supported)
		{
			try
			{
				return this.RequestThumbnail(new ParamètresFonction1 { NomFichier = nomFichier, Largeur = largeur, Hauteur = hauteur });
			}
			catch { }
		}
		return default(RetourFonction1);
	}

	RetourFonction1 RequestThumbnail(ParamètresFonction1 param)
	{
		if (Supported)
		{
			try
			{
				return this.Call<ParamètresFonction1, RetourFonction1>(1, param, null);
			}
			catch { }
		}
		return default(RetourFonction1);
	}
}
#endregion ThumbnailIpcClient
