using System.Collections.Generic;

namespace JadeDotNet
{
	/// <summary>
	/// Proxy for a hosted .NET object that is not a control, keyed in the global object-id map by
	/// its .NET id.
	/// </summary>
	public class CDotNetObject : Root
	{
		private int m_dotNetId;
		private object m_target;
		public Dictionary<string, EventHandler> m_eventHandlers = new Dictionary<string, EventHandler>();

		public CDotNetObject(int id)
		{
			SetDotNetId(id);
		}

		public void SetDotNetId(int id)
		{
			m_dotNetId = id;
		}

		public int GetDotNetId()
		{
			return m_dotNetId;
		}

		public virtual int GetId()
		{
			return GetDotNetId();
		}

		public virtual int DotNetType()
		{
			return 1;
		}

		public virtual void AddToIdMap()
		{
			Global.GetGlobals().g_ObjectId2Proxy.Add(GetId(), this);
		}

		public virtual void RemoveFromIdMap()
		{
			Global.GetGlobals().g_ObjectId2Proxy.Remove(GetId());
		}

		public override unsafe int CallBack(int command, DskParam* pParam, DskParam* pRetn, string name, ShortDskObjectId* pOid)
		{
			// Object callbacks go through the non-GUI callback path with this object's id.
			return Global.CallBack(GetId(), command, pParam, pRetn, name, pOid);
		}

		/// <summary>
		/// Has the platform make an object for value, proxies value under that object's id, and
		/// writes the id into pParam.
		/// </summary>
		public unsafe void CreateJomObject(object value, DskParam* pParam)
		{
			ShortDskObjectId oid = new ShortDskObjectId();
			Module1.jomCreateObject(&oid);
			CDotNetObject proxy = new CDotNetObject(oid.instId);
			proxy.SetTarget(value);
			proxy.AddToIdMap();
			Module1.paramSetOid(pParam, &oid);
		}

		public object GetTarget()
		{
			return m_target;
		}

		public void SetTarget(object target)
		{
			m_target = target;
		}
	}
}
