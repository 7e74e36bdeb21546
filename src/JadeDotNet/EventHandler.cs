/*
 * Binds a named .NET event on a proxied object to a method on the platform side. Initialize emits
 * a method matching the event's delegate that boxes every argument into an object array and calls
 * CommonEventHandler. CommonEventHandler finds the handler, hands an EventData to ThreadJump on
 * the platform's thread and blocks until ThreadJump signals. CommonEventHandlerPart2 then converts
 * the arguments and invokes the method named by jadeHandlerName. The DEBUG define keeps the
 * Debug.Print calls compiled in.
 */
#define DEBUG
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace JadeDotNet
{
	public class EventHandler : Root
	{
		/// <summary>
		/// Defaults to false, so raised events are dropped by CommonEventHandler until enabled is
		/// set.
		/// </summary>
		private bool m_enabled;
		private string m_eventName;
		private string m_jadeEventMethodName;
		/// <summary>
		/// RemoveDynamicEventHandler needs this same delegate instance to detach from the event.
		/// </summary>
		private Delegate m_delegate;
        public CDotNetObject m_eventSource;
        public string m_eventType;

		public bool enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool enabled = this.m_enabled;
				return enabled;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_enabled = value;
			}
		}

		public string jadeHandlerName
		{
			get
			{
				return this.m_jadeEventMethodName;
			}
			set
			{
				this.m_jadeEventMethodName = value;
			}
		}

		/// <summary>
		/// Only stores the source and event name; Initialize must run before any event is received.
		/// </summary>
		public EventHandler(CDotNetObject eventSource, string eventName)
		{
			this.m_eventSource = eventSource;
			this.m_eventName = eventName;
		}

		public override unsafe int CallBack(int command, DskParam* pParam, DskParam* pRetn, string name, ShortDskObjectId* pOid)
		{
			int result = this.m_eventSource.CallBack(command, pParam, pRetn, name, pOid);
			return result;
		}

		public void CreateDynamicEventHandler()
		{
			int index = 0;
			Type type = null;
			EventInfo eventInfo = null;
			Type eventHandlerType = null;
			Type sourceType = null;
			Type[] array = null;
			MethodInfo method = null;
			Type[] types = null;
			DynamicMethod dynamicMethod = null;
			ILGenerator iLGenerator = null;
			type = this.m_eventSource.GetTarget().GetType();
			eventInfo = type.GetEvent(m_eventName);
			eventHandlerType = eventInfo.EventHandlerType;
			sourceType = this.m_eventSource.GetType();
			// Only an exact CDotNetControl counts as a control; the flag picks which id map
			// CommonEventHandler searches.
			bool isControl = sourceType == typeof(CDotNetControl);
			array = new Type[4];
			array[0] = typeof(string);
			array[1] = typeof(int);
			array[2] = typeof(bool);
			array[3] = typeof(object[]);
			// Looked up by the exact parameter list (string, int, bool, object[]) that the emitted
			// call pushes.
			method = typeof(EventHandler).GetMethod("CommonEventHandler", array);
			types = this.GetDelegateParameterTypes(eventHandlerType);
			// A null return type makes the emitted method void, so CreateDelegate below needs a
			// void-returning event delegate.
			dynamicMethod = new DynamicMethod("JadeDynamicMethodToCallCommonEventHandler", null, types, typeof(EventHandler));
			iLGenerator = dynamicMethod.GetILGenerator();
			iLGenerator.DeclareLocal(typeof(object[]));
			int parameterCount = types.Length;
			// Emits new object[n] for n delegate parameters; a (sender, EventArgs) event gives a
			// 2-element array held in local 0.
			iLGenerator.Emit(OpCodes.Ldc_I4, parameterCount);
			iLGenerator.Emit(OpCodes.Newarr, typeof(object));
			iLGenerator.Emit(OpCodes.Stloc_0);
			index = 0;
			while (index < parameterCount)
			{
				// Ldarg_S takes a one-byte index, so Convert.ToByte throws for a parameter index
				// above 255.
				byte argIndex = System.Convert.ToByte(index);
				iLGenerator.Emit(OpCodes.Ldloc_0);
				iLGenerator.Emit(OpCodes.Ldc_I4, index);
				iLGenerator.Emit(OpCodes.Ldarg_S, argIndex);
				// Value types are boxed so they fit the object array; for example an int at index
				// 1 is boxed and stored in args[1].
				if (types[index].IsValueType)
				{
					iLGenerator.Emit(OpCodes.Box, types[index]);
				}
				iLGenerator.Emit(OpCodes.Stelem_Ref);
				index++;
			}
			// Pushes CommonEventHandler's arguments in order: event name, source id, isControl as
			// 1 or 0, then the array.
			iLGenerator.Emit(OpCodes.Ldstr, this.m_eventName);
			if (isControl)
			{
				iLGenerator.Emit(OpCodes.Ldc_I4, this.m_eventSource.GetDotNetId());
			}
			else
			{
				iLGenerator.Emit(OpCodes.Ldc_I4, this.m_eventSource.GetDotNetId());
			}
			OpCode p;
			if (isControl)
			{
				p = OpCodes.Ldc_I4_1;
			}
			else
			{
				p = OpCodes.Ldc_I4_0;
			}
			iLGenerator.Emit(p);
			iLGenerator.Emit(OpCodes.Ldloc_0);
			iLGenerator.EmitCall(OpCodes.Call, method, null);
			iLGenerator.Emit(OpCodes.Ret);
			this.m_delegate = dynamicMethod.CreateDelegate(eventHandlerType);
			// From here on each raise of the event on the target runs the emitted method.
			eventInfo.AddEventHandler(this.m_eventSource.GetTarget(), this.m_delegate);
		}

		/// <summary>
		/// Called by the emitted method: finds the proxy and its handler for the event and, when that
		/// is enabled, jumps to the platform's thread to call the handler's platform method and waits
		/// until it has run.
		/// </summary>
		public static unsafe void CommonEventHandler(string eventName, int id, bool isControl, object[] args)
		{
			CDotNetObject obj = null;
			if (isControl)
			{
				obj = Global.GetGlobals().g_ControlId2Proxy[id];
			}
			else
			{
				obj = Global.GetGlobals().g_ObjectId2Proxy[id];
			}
			EventHandler eventHandler = obj.m_eventHandlers[eventName];
			if (!eventHandler.enabled)
			{
				return;
			}
			EventData eventData = new EventData();
			eventData.obj = obj;
			eventData.args = args;
			eventData.eventHandler = eventHandler;
			// The GCHandle keeps eventData reachable and turns it into a pointer that can pass
			// through native code to ThreadJump.
			GCHandle gCHandle = GCHandle.Alloc(eventData);
			try
			{
				Module1.jomThreadJump(new JadeGenericCallback(eventHandler.ThreadJump), GCHandle.ToIntPtr(gCHandle).ToPointer());
				// Waits until ThreadJump's finally sets the event, so the handle is freed only
				// after the platform side is done with it.
				eventData.autoResetEvent.WaitOne();
			}
			finally
			{
				gCHandle.Free();
			}
		}

		public unsafe void CommonEventHandlerPart2(EventData eData)
		{
			DskParam* pParam = null;
			ShortDskParam* ptr = null;
			// The converter receives the source proxy's CreateJomObject as its way to create
			// instances.
			Convert.CreateJomInstance createJomInstance = new Convert.CreateJomInstance(eData.obj.CreateJomObject);
            Convert convert = new Convert(createJomInstance);
			ptr = null;
			pParam = null;
			object[] args = eData.args;
			int argCount = args.Length;
			if (argCount != 0)
			{
				int paramSize = sizeof(ShortDskParam);
				uint unsignedCount = (uint)argCount;
				uint byteCount;
				// Keeps count times size from wrapping past uint: with 32-byte slots, 134217727
				// slots is 4294967264 bytes, and any larger count asks for uint.MaxValue.
				if (unsignedCount <= 134217727u)
				{
					byteCount = unsignedCount * (uint)paramSize;
				}
				else
				{
					byteCount = 4294967295u;
				}
				ptr = (ShortDskParam*)Module1.newArray(byteCount);
				// If either allocation fails the method returns without calling the platform
				// method, first freeing the slot array when only the second fails.
				if (ptr != null)
				{
					// The count goes in as a short at offset 8, and slot pointers follow from
					// offset 16.
					pParam = (DskParam*)Module1.@new(528u);
					if (pParam == null)
					{
						Module1.deleteArray(ptr);
						return;
					}
					else
					{
						*(short*)pParam = 30;
						*(sbyte*)((byte*)pParam + 2) = 0;
						*(sbyte*)((byte*)pParam + 3) = 0;
						*(short*)((byte*)pParam + 8) = (short)argCount;
					}
				}
				else
				{
					return;
				}
			}
			try
			{
				int index = 0;
				while (index < argCount)
				{
					// Slot i lives at ptr + i*32 and its full address is written into the list at offset
					// 16 + i*sizeof(IntPtr); e.g. arg 2 sits at ptr+64, its pointer at offset 32 on 64 bits.
					Module1.paramCreateJadeAny((DskParam*)(ptr + index), 2);
					*(IntPtr*)((byte*)pParam + 16 + index * sizeof(IntPtr)) = (IntPtr)(ptr + index);
					// Each slot is set up by paramCreateJadeAny before ToDskParam writes the
					// converted argument into it.
					convert.ToDskParam(args[index], (DskParam*)(ptr + index));
					index++;
				}
				EventHandler eventHandler = eData.eventHandler;
				string jadeEventMethodName = eventHandler.m_jadeEventMethodName;
				// A nonzero result is only logged; nothing reports it back to the code that raised
				// the event.
				int error = eData.obj.CallBack(Module1.InvokeMethodCommand, pParam, null, jadeEventMethodName, null);
				if (error != 0)
				{
					Global.Log(string.Format("Jade event method call failed with error {0}", error));
				}
			}
			finally
			{
				// Both blocks are freed on every path after allocation, including when a
				// conversion throws.
				Module1.deleteArray(ptr);
				Module1.delete(pParam);
			}
		}

		public void Initialize()
		{
			this.CreateDynamicEventHandler();
			// CommonEventHandler finds this handler through this entry, keyed by event name.
			this.m_eventSource.m_eventHandlers[this.m_eventName] = this;
		}

		public Type[] GetDelegateParameterTypes(Type d)
		{
			int num = 0;
			ParameterInfo[] array = null;
			Type[] array2 = null;
			MethodInfo method = null;
			array = null;
			array2 = null;
			if (d.BaseType != typeof(MulticastDelegate))
			{
				Debug.Print("Not a delegate.");
			}
			// Parameter types come from the delegate's Invoke method; by-ref parameters keep their
			// by-ref type.
			method = d.GetMethod("Invoke");
			if (method == null)
			{
				Debug.Print("Not a delegate.");
			}
			array = method.GetParameters();
			array2 = new Type[array.Length];
			num = 0;
			while (num < array.Length)
			{
				if (array[num].ParameterType.IsByRef)
				{
					array2[num] = array[num].ParameterType;
				}
				else
				{
					array2[num] = array[num].ParameterType;
				}
				num++;
			}
			Type[] result = array2;
			return result;
		}

		public Type GetDelegateReturnType(Type d)
		{
			MethodInfo method = null;
			if (d.BaseType != typeof(MulticastDelegate))
			{
				Debug.Print("Not a delegate.");
			}
			method = d.GetMethod("Invoke");
			if (method == null)
			{
				Debug.Print("Not a delegate.");
			}
			Type returnType = method.ReturnType;
			return returnType;
		}

		public void RemoveDynamicEventHandler()
		{
			Type type = null;
			EventInfo eventInfo = null;
			type = this.m_eventSource.GetTarget().GetType();
			eventInfo = type.GetEvent(m_eventName);
			eventInfo.RemoveEventHandler(this.m_eventSource.GetTarget(), this.m_delegate);
		}

		public unsafe int ThreadJump(DskHandle* pHandle, void* pParam)
		{
			EventData eventData = null;
			IntPtr intPtr = new IntPtr(pParam);
			// The handle is still allocated here because CommonEventHandler is blocked waiting for
			// the signal below.
			GCHandle gCHandle = GCHandle.FromIntPtr(intPtr);
			eventData = (EventData)gCHandle.Target;
			try
			{
				this.CommonEventHandlerPart2(eventData);
			}
			finally
			{
				// Set in finally so the waiting thread wakes even when the platform call throws.
				eventData.autoResetEvent.Set();
			}
			int result = 0;
			return result;
		}
	}
}
