using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	/// <summary>Interface de référence à la librairie interop (COM) IWshRuntimeLibrary.</summary>
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("C7C3F5B5-88A3-11D0-ABCB-00A0C90FFFC0")]
	[DefaultMember("Path")]
	internal class FileClass : File, IFile
	{
		/// <summary>Efface un fichier permanemment.</summary>
		/// <param name="Force">Mettez à 'true' pour forcer l'effacement (si <see langword="true" /> l'effacement est sans confirmation sinon demande confirmation).</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1200)]
		public virtual extern void Delete([In] bool Force = false);

		/// <summary>Copie un fichier vers la destination spécifiée..</summary>
		/// <param name="Destination">Destination du fichier à copier.</param>
		/// <param name="OverWriteFiles">Mettez à 'false' pour ne pas écraser la destination.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1202)]
		public virtual extern void Copy([In][MarshalAs(UnmanagedType.BStr)] string Destination, [In] bool OverWriteFiles = true);

		/// <summary>Déplace un fichier vers la destination spécifiée.</summary>
		/// <param name="Destination">Destination du fichier à déplacer.</param>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1204)]
		public virtual extern void Move([In][MarshalAs(UnmanagedType.BStr)] string Destination);

		/// <summary>Ouvre un fichier comme objet TextStream.</summary>
		/// <param name="IOMode">Type de mode d'entrée/sortie.</param>
		/// <param name="Format">Format du texte à lire dans le fichier.</param>
		/// <returns>Le fichier ouvert.</returns>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1100)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern TextStream OpenAsTextStream([In] IOMode IOMode = IOMode.ForReading, [In] TristateFormat Format = TristateFormat.TristateFalse);
	}
}
