using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	/// <summary>Interface de référence à la librairie interop (COM) IWshRuntimeLibrary.</summary>
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("C7C3F5B2-88A3-11D0-ABCB-00A0C90FFFC0")]
	internal class DrivesClass : IEnumerable, Drives, IDriveCollection
	{
		/// <summary>Méthodes requises pour la prise en charge des interfaces IEnumerable.</summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(-4)]
		[TypeLibFunc(TypeLibFuncFlags.FRestricted | TypeLibFuncFlags.FHidden)]
		public virtual extern IEnumerator GetEnumerator();
	}
}
