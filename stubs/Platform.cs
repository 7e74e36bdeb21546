// Stand-in for the native API of the object platform that loads JadeDotNet. The platform itself is
// not rebuilt: this file gives the parameter, memory, object and callback calls that the library
// makes a plain working form on unmanaged memory, runs a thread jump at once on the calling thread,
// and lets platformMethods, filled by the example and the tests, play the platform's own methods.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using JadeDotNet;

/// <summary>
/// A parameter list (format 30 at offset 0, count at offset 8, slot pointers from offset 16) or,
/// cast from a slot, one parameter.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 528)]
public struct DskParam
{
}

/// <summary>
/// One parameter: its kind, and its value, a number or an unmanaged UTF-16 string.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public struct ShortDskParam
{
	[FieldOffset(0)]
	public short kind;
	[FieldOffset(8)]
	public int number;
	[FieldOffset(8)]
	public IntPtr text;
}

/// <summary>
/// The id of a platform object.
/// </summary>
public struct ShortDskObjectId
{
	public int instId;
}

/// <summary>
/// A platform handle, opaque to the library.
/// </summary>
public struct DskHandle
{
}

/// <summary>
/// The platform's native calls.
/// </summary>
public static unsafe class Module1
{
	public const int InvokeMethodCommand = 24;
	public const int UnknownCommandError = 1;
	public const int NoSuchMethodError = 2;

	private const short KindAny = 0;
	private const short KindNull = 1;
	private const short KindInteger = 2;
	private const short KindBoolean = 3;
	private const short KindString = 4;
	private const short KindOid = 5;

	private static int s_lastInstId;

	/// <summary>
	/// The platform's methods by name: receiver id, whether the call came by the GUI path, and the
	/// arguments.
	/// </summary>
	public static Dictionary<string, Action<int, bool, object[]>> platformMethods = new Dictionary<string, Action<int, bool, object[]>>();

	public static void* newArray(uint size)
	{
		return @new(size);
	}

	public static void deleteArray(void* p)
	{
		delete(p);
	}

	public static void* @new(uint size)
	{
		try
		{
			return Marshal.AllocHGlobal(new IntPtr(size)).ToPointer();
		}
		catch (OutOfMemoryException)
		{
			return null;
		}
	}

	public static void delete(void* p)
	{
		Marshal.FreeHGlobal(new IntPtr(p));
	}

	public static void paramCreateJadeAny(DskParam* pParam, int option)
	{
		Set(pParam, KindAny, 0);
	}

	public static void paramSetInteger(DskParam* pParam, int value)
	{
		Set(pParam, KindInteger, value);
	}

	public static void paramSetBoolean(DskParam* pParam, bool value)
	{
		Set(pParam, KindBoolean, value ? 1 : 0);
	}

	/// <summary>
	/// Copies the string to unmanaged memory, which this stand-in never frees.
	/// </summary>
	public static void paramSetString(DskParam* pParam, string value)
	{
		Set(pParam, KindString, 0);
		((ShortDskParam*)pParam)->text = Marshal.StringToHGlobalUni(value);
	}

	public static void paramSetOid(DskParam* pParam, ShortDskObjectId* pOid)
	{
		if (pOid == null)
		{
			Set(pParam, KindNull, 0);
		}
		else
		{
			Set(pParam, KindOid, pOid->instId);
		}
	}

	public static void jomCreateObject(ShortDskObjectId* pOid)
	{
		pOid->instId = Interlocked.Increment(ref s_lastInstId);
	}

	internal static int jomThreadJump(JadeGenericCallback callback, void* pParam)
	{
		return callback(null, pParam);
	}

	public static int jomCallBack(int id, bool gui, int command, DskParam* pParam, DskParam* pRetn, string name, ShortDskObjectId* pOid)
	{
		Action<int, bool, object[]> method;
		if (command != InvokeMethodCommand)
		{
			return UnknownCommandError;
		}
		if (!platformMethods.TryGetValue(name, out method))
		{
			return NoSuchMethodError;
		}
		int count = pParam == null ? 0 : *(short*)((byte*)pParam + 8);
		object[] args = new object[count];
		for (int i = 0; i < count; i++)
		{
			args[i] = Get((ShortDskParam*)*(IntPtr*)((byte*)pParam + 16 + i * sizeof(IntPtr)));
		}
		method(id, gui, args);
		return 0;
	}

	private static void Set(DskParam* pParam, short kind, int number)
	{
		ShortDskParam* slot = (ShortDskParam*)pParam;
		slot->text = IntPtr.Zero;
		slot->kind = kind;
		slot->number = number;
	}

	private static object Get(ShortDskParam* slot)
	{
		switch (slot->kind)
		{
			case KindInteger:
				return slot->number;
			case KindBoolean:
				return slot->number != 0;
			case KindString:
				return Marshal.PtrToStringUni(slot->text);
			case KindOid:
				ShortDskObjectId oid;
				oid.instId = slot->number;
				return oid;
			default:
				return null;
		}
	}
}
