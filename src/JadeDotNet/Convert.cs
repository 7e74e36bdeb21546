namespace JadeDotNet
{
	/// <summary>
	/// Writes .NET values into platform parameters; values with no platform primitive become
	/// platform objects through the CreateJomInstance delegate.
	/// </summary>
	public class Convert
	{
		public unsafe delegate void CreateJomInstance(object value, DskParam* pParam);

		private CreateJomInstance m_createJomInstance;

		public Convert(CreateJomInstance createJomInstance)
		{
			m_createJomInstance = createJomInstance;
		}

		public unsafe void ToDskParam(object value, DskParam* pParam)
		{
			if (value == null)
			{
				Module1.paramSetOid(pParam, null);
			}
			else if (value is bool)
			{
				Module1.paramSetBoolean(pParam, (bool)value);
			}
			else if (value is int)
			{
				Module1.paramSetInteger(pParam, (int)value);
			}
			else if (value is string)
			{
				Module1.paramSetString(pParam, (string)value);
			}
			else
			{
				m_createJomInstance(value, pParam);
			}
		}
	}
}
