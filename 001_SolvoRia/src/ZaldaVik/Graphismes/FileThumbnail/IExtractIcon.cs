using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZaldaVik.Graphismes.FileThumbnail
{
	/// <summary>Expose l'interface COM IExtractIcon.</summary>
	[ComImport]
	[Guid("000214FA-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IExtractIcon
	{
		/// <summary>Obtient l'emplacement (nom de fichier) d'une icône associée.</summary>
		/// <param name="uFlags">[entrée] Fanions pour indiquer quel type d'icône est demandé.</param>
		/// <param name="szIconFile">[entrée] Buffer stockant le nom du fichier contenant l'icône.</param>
		/// <param name="cchMax">[entrée] Longueur en caractères du buffer renvoyé par szIconFile.</param>
		/// <param name="piIndex">[sortie] Index de la icône dans le fichier windows.</param>
		/// <param name="pwFlags">[sortie] Propriétés des icônes : GIL_SIMULATEDOC, GIL_PERINSTANCE, GIL_PERCLASS, GIL_NOTFILENAME, GIL_DONTCACHE.</param>
		void GetIconLocation([In] int uFlags, [In][Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder szIconFile, [In] int cchMax, [In][Out] ref int piIndex, [In][Out] ref int pwFlags);

		/// <summary>Retourne un handle représentant l'image grande taille et/ou l'image 16x16 sélectionnée à partir d'un fichier, en fonction d'une ressource icône.</summary>
		/// <param name="pszFile">Nom du fichier image à partir du quel nous devons capturer une image.</param>
		/// <param name="nIconIndex">Index de l'icône, en cas d'utilisation d'une liste d'images d'index pour les icônes.</param>
		/// <param name="phiconLarge">Un pointeur vers un handle d'icône de taille 32x32 pixels.</param>
		/// <param name="phiconSmall">Un pointeur vers un handle d'icône de taille 16x16 pixels.</param>
		/// <param name="nIconSize">Taille totale de l'icône.</param>
		void Extract([In][MarshalAs(UnmanagedType.LPWStr)] string pszFile, [In] int nIconIndex, [In][Out] ref nint phiconLarge, [In][Out] ref nint phiconSmall, [In] int nIconSize);
	}
}
