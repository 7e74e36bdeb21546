/*
 * Checks that a control proxy and an object proxy sharing one id sit apart in their two maps. It
 * also checks that a second AddToIdMap throws and that removal frees the id.
 */
using System;
using JadeDotNet;
using Xunit;

// The library's globals are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JadeDotNet.Tests
{
	public class IdMapTests
	{
		[Fact]
		public void AProxyStandsOnceInItsOwnIdMap()
		{
			CDotNetObject[] proxies = { new CDotNetControl(-1), new CDotNetObject(-1) };
			foreach (CDotNetObject proxy in proxies)
			{
				proxy.AddToIdMap();
				Assert.Throws<ArgumentException>(() => proxy.AddToIdMap());
				proxy.RemoveFromIdMap();
				proxy.AddToIdMap();
			}
			Assert.Same(proxies[0], Global.GetGlobals().g_ControlId2Proxy[-1]);
			Assert.Same(proxies[1], Global.GetGlobals().g_ObjectId2Proxy[-1]);
			// Cleared so the shared maps keep no -1 entry for other tests.
			foreach (CDotNetObject proxy in proxies)
			{
				proxy.RemoveFromIdMap();
			}
		}
	}
}
