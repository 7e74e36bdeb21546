using System;
using System.Collections.Generic;

namespace JadeDotNet
{
	/// <summary>
	/// The library's one set of globals: the id maps of the hosted proxies, and the calls that
	/// hand a callback to the platform.
	/// </summary>
	public class Global
	{
		private static Global s_globals = new Global();

		public Dictionary<int, CDotNetControl> g_ControlId2Proxy = new Dictionary<int, CDotNetControl>();
		public Dictionary<int, CDotNetObject> g_ObjectId2Proxy = new Dictionary<int, CDotNetObject>();

		public static Global GetGlobals()
		{
			return s_globals;
		}

		public static unsafe int CallBackGui(int id, int command, DskParam* pParam, DskParam* pRetn, string name, ShortDskObjectId* pOid)
		{
			return Module1.jomCallBack(id, true, command, pParam, pRetn, name, pOid);
		}

		public static unsafe int CallBack(int id, int command, DskParam* pParam, DskParam* pRetn, string name, ShortDskObjectId* pOid)
		{
			return Module1.jomCallBack(id, false, command, pParam, pRetn, name, pOid);
		}

		public static void Log(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
