using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using JadeDotNet;

namespace JadeDotNet.Examples
{
	/// <summary>
	/// Plays the platform's part: hosts a button and a collection, binds their events to platform
	/// methods that print what they receive, and fires the events.
	/// </summary>
	public static class Program
	{
		public static unsafe int Main()
		{
			Module1.platformMethods["buttonClicked"] = Print("buttonClicked");
			Module1.platformMethods["collectionChanged"] = Print("collectionChanged");

			Form form = new Form();
			Button button = new Button();
			button.Text = "Hosted button";
			form.Controls.Add(button);
			form.Show();
			CDotNetControl control = new CDotNetControl(1);
			control.SetTarget(button);
			control.AddToIdMap();
			Bind(control, "Click", "buttonClicked");

			ObservableCollection<string> collection = new ObservableCollection<string>();
			ShortDskObjectId oid;
			Module1.jomCreateObject(&oid);
			CDotNetObject obj = new CDotNetObject(oid.instId);
			obj.SetTarget(collection);
			obj.AddToIdMap();
			Bind(obj, "CollectionChanged", "collectionChanged");

			button.PerformClick();
			collection.Add("first");
			collection.Add("second");
			form.Dispose();
			return 0;
		}

		private static void Bind(CDotNetObject proxy, string eventName, string methodName)
		{
			EventHandler handler = new EventHandler(proxy, eventName);
			handler.jadeHandlerName = methodName;
			handler.enabled = true;
			handler.Initialize();
		}

		/// <summary>
		/// A platform method that prints its name, receiver, path and arguments, an object
		/// argument by its proxy's target.
		/// </summary>
		private static Action<int, bool, object[]> Print(string name)
		{
			return (id, gui, args) =>
			{
				Console.WriteLine("{0} on {1} by the {2} path", name, id, gui ? "GUI" : "non-GUI");
				foreach (object arg in args)
				{
					object value = arg;
					if (arg is ShortDskObjectId)
					{
						value = Global.GetGlobals().g_ObjectId2Proxy[((ShortDskObjectId)arg).instId].GetTarget();
					}
					Console.WriteLine("  {0}", value);
				}
			};
		}
	}
}
