using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace ZaldaVik.Graphismes.FileThumbnail
{
	/// <summary>Expose l'interface COM IExtractImage.</summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("BB2E617C-0920-11D1-9A0B-00C04FC2D6C1")]
	internal interface IExtractImage
	{
		/// <summary>Obtient l'emplacement du fichier image.</summary>
		/// <param name="pszPathBuffer">[entrée] Buffer stockant le nom du fichier contenant l'image.</param>
		/// <param name="cch">[entrée] Longueur en caractères du buffer renvoyé par pszPathBuffer.</param>
		/// <param name="pdwPriority">[sortie] Indique la priorité vers l'affichage rapide ou de la qualité. Peut être combiné comme (IEIFLAG_ASYNC | IEIFLAG_QUALITY).</param>
		/// <param name="prgSize">[entrée] Dimensions de l'image souhaitées.</param>
		/// <param name="dwRecClrDepth">[entrée] Profondeur de couleur recommandée pour l'image.</param>
		/// <param name="pdwFlags">[sortie] Flags indiquant comment l'image doit être rendue.</param>
		/// <returns>Retourne NOERROR si sans erreurs.</returns>
		[PreserveSig]
		int GetLocation([In][Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPathBuffer, [In] int cch, out int pdwPriority, [In] ref NativeSize prgSize, [In] int dwRecClrDepth, [In] ref ExtractImageFlags pdwFlags);

		/// <summary>Extrait une image à partir d'un fichier spécifié.</summary>
		/// <returns>Retourne le handle de l'image.</returns>
		nint Extract();
	}
}
