/*
 * Proxy for a hosted Windows Forms control, keyed by its .NET id. It adds and removes itself in
 * the global control-id map that CommonEventHandler reads, forwards callbacks to the GUI callback
 * path with that id, reports type 0 and returns its target cast to Control.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace JadeDotNet
{
	public class CDotNetControl : CDotNetObject
	{
        public CDotNetControl(int id) : base(id)
        {
            SetDotNetId(id);
        }

		public override void AddToIdMap()
		{
			Global.GetGlobals().g_ControlId2Proxy.Add(GetId(), this);
		}

		public override unsafe int CallBack(int command, DskParam* pParam, DskParam* pRetn, string name, ShortDskObjectId* pOid)
		{
			int result = Global.CallBackGui(GetId(), command, pParam, pRetn, name, pOid);
			return result;
		}

		public override int GetId()
		{
			int dotNetId = GetDotNetId();
			return dotNetId;
		}

		public override int DotNetType()
		{
			int result = 0;
			return result;
		}

		public override void RemoveFromIdMap()
		{
			Global.GetGlobals().g_ControlId2Proxy.Remove(GetId());
		}

		public Control GetHostedControl()
		{
			Control hostedWinFormsCtrl = (Control)GetTarget();
			return hostedWinFormsCtrl;
		}
	}
}
