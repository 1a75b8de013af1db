using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ChromaAlerts
{
	/// <summary>
	/// Wraps the dbghelp MiniDumpWriteDump call so that it always writes a dump of the current
	/// process into a file handle supplied by the caller.
	/// </summary>
	public static class MiniDump
	{
		public enum ExceptionInfo
		{
			None,
			Present
		}

		/// <summary>
		/// These values are passed unchanged as the native dump type, so they must keep the native
		/// bit values. Flags can be combined with |.
		/// </summary>
		[Flags]
		public enum Option : uint
		{
			Normal = 0x00000000,
			WithDataSegs = 0x00000001,
			WithFullMemory = 0x00000002,
			WithHandleData = 0x00000004,
			FilterMemory = 0x00000008,
			ScanMemory = 0x00000010,
			WithUnloadedModules = 0x00000020,
			WithIndirectlyReferencedMemory = 0x00000040,
			FilterModulePaths = 0x00000080,
			WithProcessThreadData = 0x00000100,
			WithPrivateReadWriteMemory = 0x00000200,
			WithoutOptionalData = 0x00000400,
			WithFullMemoryInfo = 0x00000800,
			WithThreadInfo = 0x00001000,
			WithCodeSegs = 0x00002000,
			WithoutAuxiliaryState = 0x00004000,
			WithFullAuxiliaryState = 0x00008000,
			WithPrivateWriteCopyMemory = 0x00010000,
			IgnoreInaccessibleMemory = 0x00020000,
			ValidTypeFlags = 0x0003ffff
		}

		/// <summary>
		/// Structure used by WriteMinidumpUsingExceptionInfo
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		public struct MiniDumpExceptionInformation
		{
			/// <summary>
			/// Field order and Pack = 4 must match the native exception information structure,
			/// because it is passed by reference to dbghelp.
			/// </summary>
			public uint ThreadId;
			public IntPtr ExceptionPointers;
			/// <summary>
			/// Marshalled as a 4-byte Win32 BOOL. The false value set below means the pointers
			/// refer to the caller's own memory, which here is also the process being dumped.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool ClientPointers;
		}

		/// <summary>
		/// Writes a mini dump to the specified file.
		/// </summary>
		/// <param name="fileHandle">Handle to a file to write to.</param>
		/// <param name="options">Mini dump type. No flags or a combination of Option flags.</param>
		/// <param name="exceptionInfo">Flags to determine whether the exception info is present.</param>
		public static bool Write(
				SafeHandle fileHandle,
				Option options,
				ExceptionInfo exceptionInfo
			)
		{
			// The handle and the id both come from this process, so the dump never describes
			// another process.
			var currentProcess = Process.GetCurrentProcess();
			var currentProcessHandle = currentProcess.Handle;
			var currentProcessId = (uint)currentProcess.Id;

			MiniDumpExceptionInformation exp;

			var bRetValue = false;

			// This is the native OS thread id. A managed thread id is not interchangeable with it.
			exp.ThreadId = GetCurrentThreadId();

			exp.ClientPointers = false;
			exp.ExceptionPointers = IntPtr.Zero;

			if (exceptionInfo == ExceptionInfo.Present)
			{
				// The exception data is attached only when the caller asks for it and the runtime
				// supplies a non-zero pointer.
				exp.ExceptionPointers = Marshal.GetExceptionPointers();
			}

			// With no exception pointer, a null structure pointer is passed instead of a structure
			// whose pointer field is zero. The IntPtr overload exists for this case.
			if (exp.ExceptionPointers == IntPtr.Zero)
			{
				bRetValue = MiniDumpWriteDump(currentProcessHandle, currentProcessId, fileHandle, (uint)options,
					IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			}
			else
			{
				bRetValue = MiniDumpWriteDump(currentProcessHandle, currentProcessId, fileHandle, (uint)options,
					ref exp, IntPtr.Zero, IntPtr.Zero);
			}

			// False means the native call failed. Because of SetLastError, the error code can be
			// read with Marshal.GetLastWin32Error.
			return bRetValue;
		}

		/// <summary>
		/// Writes a mini dump to the specified file. No exception information present.
		/// </summary>
		/// <param name="fileHandle">Handle to a file to write to.</param>
		/// <param name="dumpType">Type of the dump to write.</param>
		public static bool Write(
				SafeHandle fileHandle,
				Option dumpType
			)
		{
			return Write(fileHandle, dumpType, ExceptionInfo.None);
		}

		#region P/Invoke defs
		/// <summary>
		/// Writes a mini dump of a currently executing process to a file that can be loaded in a debugger.
		/// Passing an exception information allows you to load the state of all the variables in that
		/// catch clause.
		/// </summary>
		/// <param name="hProcess">Handle to the process from which to dump.</param>
		/// <param name="processId">Process ID from which to dump.</param>
		/// <param name="hFile">Handle to a file to write to.</param>
		/// <param name="dumpType">Type of dump.</param>
		/// <param name="expParam">Pointer to the exception information structure.</param>
		[DllImport("dbghelp.dll",
			EntryPoint = "MiniDumpWriteDump",
			CallingConvention = CallingConvention.StdCall,
			CharSet = CharSet.Unicode,
			ExactSpelling = true,
			SetLastError = true)]
		private static extern bool MiniDumpWriteDump(
				IntPtr hProcess,
				uint processId,
				SafeHandle hFile,
				uint dumpType,
				[In] ref MiniDumpExceptionInformation expParam,
				IntPtr userStreamParam,
				IntPtr callbackParam
			);

		/// <summary>
		/// Writes a mini dump of a currently executing process to a file that can be loaded in a debugger.
		/// </summary>
		/// <param name="hProcess">Handle to the process from which to dump.</param>
		/// <param name="processId">Process ID from which to dump.</param>
		/// <param name="hFile">Handle to a file to write to.</param>
		/// <param name="dumpType">Type of dump.</param>
		/// <param name="expParam">Unused.</param>
		/// <param name="userStreamParam">Unused.</param>
		/// <param name="callbackParam">Unused.</param>
		[DllImport("dbghelp.dll",
			EntryPoint = "MiniDumpWriteDump",
			CallingConvention = CallingConvention.StdCall,
			CharSet = CharSet.Unicode,
			ExactSpelling = true,
			SetLastError = true)]
		private static extern bool MiniDumpWriteDump(
				IntPtr hProcess,
				uint processId,
				SafeHandle hFile,
				uint dumpType,
				IntPtr expParam,
				IntPtr userStreamParam,
				IntPtr callbackParam
			);

		/// <summary>
		/// The native thread id that the exception structure expects.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
		private static extern uint GetCurrentThreadId();
		#endregion // P/Invoke defs
	}
}
