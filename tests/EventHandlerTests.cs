using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JadeDotNet;
using Xunit;

namespace JadeDotNet.Tests
{
	public delegate void CountedHandler(object sender, int count, string text, bool flag);

	/// <summary>
	/// A hosted object that is not a control, with an event of value-type and string parameters
	/// and one with no sender.
	/// </summary>
	public class Counter
	{
		public event CountedHandler Counted;
		public event Action<int> Stepped;

		public void Raise(int count, string text, bool flag)
		{
			Counted?.Invoke(this, count, text, flag);
			Stepped?.Invoke(count);
		}
	}

	public class EventHandlerTests
	{
		/// <summary>
		/// Receiver id, GUI-path flag and argument array of each platform call, in call order.
		/// </summary>
		private List<Tuple<int, bool, object[]>> m_calls = new List<Tuple<int, bool, object[]>>();

		/// <summary>
		/// Each test passes its own proxy id, since AddToIdMap throws on an id already mapped and
		/// nothing here removes the proxy afterwards. The platform method is registered before the
		/// event can fire; otherwise jomCallBack would answer NoSuchMethodError.
		/// </summary>
		private EventHandler Bind(CDotNetObject proxy, object target, string eventName, string methodName)
		{
			proxy.SetTarget(target);
			proxy.AddToIdMap();
			Module1.platformMethods[methodName] = (id, gui, args) => m_calls.Add(Tuple.Create(id, gui, args));
			EventHandler handler = new EventHandler(proxy, eventName);
			handler.jadeHandlerName = methodName;
			handler.enabled = true;
			handler.Initialize();
			return handler;
		}

		[Fact]
		public void AButtonClickReachesItsMethodByTheGuiPath()
		{
			using (Form form = new Form())
			{
				Button button = new Button();
				form.Controls.Add(button);
				form.Show();
				// A control proxy is expected to call back by the GUI path, unlike the object
				// proxies in the other tests.
				Bind(new CDotNetControl(2), button, "Click", "clicked");
				button.PerformClick();
				Assert.Single(m_calls);
				Assert.Equal(2, m_calls[0].Item1);
				Assert.True(m_calls[0].Item2);
				object[] args = m_calls[0].Item3;
				Assert.Equal(2, args.Length);
				// Sender and EventArgs both arrive as object ids, so the test resolves them
				// through the object map back to the instances.
				Assert.Same(button, Global.GetGlobals().g_ObjectId2Proxy[((ShortDskObjectId)args[0]).instId].GetTarget());
				Assert.IsAssignableFrom<EventArgs>(Global.GetGlobals().g_ObjectId2Proxy[((ShortDskObjectId)args[1]).instId].GetTarget());
			}
		}

		[Fact]
		public void AnObjectEventReachesItsMethodWithItsValuesConverted()
		{
			Counter counter = new Counter();
			Bind(new CDotNetObject(-2), counter, "Counted", "counted");
			counter.Raise(5, "five", true);
			// The second raise checks that a negative count, a null string and false come through
			// unchanged.
			counter.Raise(-1, null, false);
			Assert.Equal(2, m_calls.Count);
			Assert.Equal(-2, m_calls[0].Item1);
			Assert.False(m_calls[0].Item2);
			Assert.Same(counter, Global.GetGlobals().g_ObjectId2Proxy[((ShortDskObjectId)m_calls[0].Item3[0]).instId].GetTarget());
			// Slot 0 holds the sender, so the event's own values start at index 1.
			Assert.Equal(new object[] { 5, "five", true }, new ArraySegment<object>(m_calls[0].Item3, 1, 3));
			Assert.Equal(new object[] { -1, null, false }, new ArraySegment<object>(m_calls[1].Item3, 1, 3));
		}

		[Fact]
		public void AnEventWithoutASenderReachesItsMethod()
		{
			Counter counter = new Counter();
			Bind(new CDotNetObject(-6), counter, "Stepped", "stepped");
			counter.Raise(6, "six", true);
			// With no sender parameter, the argument array holds only the count.
			Assert.Equal(new object[] { 6 }, Assert.Single(m_calls).Item3);
		}

		[Fact]
		public void ADisabledOrRemovedHandlerDeliversNothing()
		{
			Counter counter = new Counter();
			EventHandler handler = Bind(new CDotNetObject(-3), counter, "Counted", "countedWhileOff");
			// Neither the disabled raise nor the raise after removal may deliver anything. enabled
			// is set back first so that the second raise tests removal alone.
			handler.enabled = false;
			counter.Raise(1, "disabled", true);
			handler.enabled = true;
			handler.RemoveDynamicEventHandler();
			counter.Raise(2, "removed", true);
			Assert.Empty(m_calls);
		}

		[Fact]
		public void AFailedMethodCallIsLoggedAndTheRaiserGoesOn()
		{
			Counter counter = new Counter();
			Bind(new CDotNetObject(-4), counter, "Counted", "missing");
			// Removing the method after binding makes jomCallBack return NoSuchMethodError. The
			// error is expected in Console.Error, and Raise is not expected to throw.
			Module1.platformMethods.Remove("missing");
			StringWriter error = new StringWriter();
			TextWriter standardError = Console.Error;
			Console.SetError(error);
			try
			{
				counter.Raise(3, "three", false);
			}
			finally
			{
				// Restoring in finally keeps later tests writing to the real standard error.
				Console.SetError(standardError);
			}
			Assert.Contains("Jade event method call failed with error " + Module1.NoSuchMethodError, error.ToString());
		}

		[Fact]
		public unsafe void AMethodThatThrowsStillReleasesTheWaitingThread()
		{
			EventHandler handler = Bind(new CDotNetObject(-7), new Counter(), "Counted", "throws");
			Module1.platformMethods["throws"] = (id, gui, args) => { throw new InvalidOperationException(); };
			// ThreadJump is called directly with a GCHandle to the EventData, standing in for the
			// platform's jump. The exception must propagate and the event must still be set, so
			// WaitOne(0) succeeds without blocking.
			EventData eventData = new EventData { obj = handler.m_eventSource, args = new object[] { 7 }, eventHandler = handler };
			GCHandle gcHandle = GCHandle.Alloc(eventData);
			try
			{
				Assert.Throws<InvalidOperationException>(() => handler.ThreadJump(null, GCHandle.ToIntPtr(gcHandle).ToPointer()));
			}
			finally
			{
				gcHandle.Free();
			}
			Assert.True(eventData.autoResetEvent.WaitOne(0));
		}

		[Fact]
		public void AnEventTheTargetLacksMakesInitializeThrow()
		{
			CDotNetObject proxy = new CDotNetObject(-5);
			proxy.SetTarget(new Counter());
			// Binding to an event the target does not declare is expected to fail in Initialize
			// with a NullReferenceException.
			Assert.Throws<NullReferenceException>(() => new EventHandler(proxy, "Missing").Initialize());
		}
	}
}
