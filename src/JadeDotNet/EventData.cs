using System.Threading;

namespace JadeDotNet
{
	/// <summary>
	/// One fired event, carried across the thread jump to the platform's thread; autoResetEvent
	/// is set once the platform method has run.
	/// </summary>
	public class EventData
	{
		public CDotNetObject obj;
		public object[] args;
		public EventHandler eventHandler;
		public AutoResetEvent autoResetEvent = new AutoResetEvent(false);
	}
}
