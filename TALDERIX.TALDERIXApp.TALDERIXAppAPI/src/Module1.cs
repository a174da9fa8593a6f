using System;
using System.Runtime.InteropServices;

/// <summary>
/// The module class of the library. These are the natives that msclr/interop/xthreads.cs and
/// MeltaNex/Guid.cs call: the C runtime's copy and free.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// Copies the 16 bytes of A_1 into A_0.
	/// </summary>
	internal unsafe static void GuidCopy(global::MeltaNex.Guid* A_0, global::MeltaNex.Guid* A_1)
	{
		Buffer.MemoryCopy(A_1, A_0, sizeof(global::MeltaNex.Guid), sizeof(global::MeltaNex.Guid));
	}

	/// <summary>
	/// Frees a buffer of the C runtime's heap; a null pointer is ignored.
	/// </summary>
	internal unsafe static void FreeNativeBuffer(sbyte* A_0)
	{
		Marshal.FreeHGlobal((IntPtr)A_0);
	}

	internal unsafe static void __ExceptionPtrCopy(global::std.exception_ptr* A_0, global::std.exception_ptr* A_1)
	{
		Buffer.MemoryCopy(A_1, A_0, sizeof(global::std.exception_ptr), sizeof(global::std.exception_ptr));
	}

	/// <summary>
	/// Clears the pointer, so it holds no exception.
	/// </summary>
	internal unsafe static void __ExceptionPtrDestroy(global::std.exception_ptr* A_0)
	{
		*A_0 = default(global::std.exception_ptr);
	}
}
