using System;
using System.Runtime.InteropServices;

namespace ZaldaVik.Graphismes.FileThumbnail
{
	/// <summary>Expose l'interface COM IEnumIDList.</summary>
	[ComImport]
	[Guid("000214F2-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IEnumIDList
	{
		/// <summary>Récupère les éléments suivants dans un objet IEnumIDList.</summary>
		/// <param name="celt">Nombre d'éléments dans le tableau. Définissez ce paramètre à 1 si vous chargez les éléments un par un.</param>
		/// <param name="rgelt">Tableau d'éléments d'adresse. Il appartient à l'appelant la libération des éléments référencés dans ce tableau.</param>
		/// <param name="pceltFetched">Reçoit le nombre d'éléments récupérés de rgelt. Ce paramètre peut être NULL si celt vaut 1.</param>
		/// <returns>Retourne S_OK si d'autres éléments sont disponibles (si la boucle n'intervient pas) ou, sinon, retourne S_FALSE.</returns>
		[PreserveSig]
		int Next([In] int celt, [In][Out] ref IntPtr rgelt, [In][Out] ref int pceltFetched);

		/// <summary>
		/// Member order must match the COM vtable; reordering breaks every call.
		/// </summary>
		void Skip([In] int celt);

		void Reset();

		/// <summary>
		/// The clone keeps the current position independently of this enumerator.
		/// </summary>
		[return: MarshalAs(UnmanagedType.Interface)]
		IEnumIDList Clone();
	}
}
