namespace JadeDotNet
{
	/// <summary>
	/// Base of every proxy and event handler: each passes platform calls on through CallBack.
	/// </summary>
	public abstract class Root
	{
		public abstract unsafe int CallBack(int command, DskParam* pParam, DskParam* pRetn, string name, ShortDskObjectId* pOid);
	}
}
