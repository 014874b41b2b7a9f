// Stand-in for the BestHTTP HTTP client library: its response cache service (BestHTTP.Caching).
// No cache is kept here (every request goes to the network), so the figures are zero and the
// maintenance and clearing have nothing to do.
using System;

namespace BestHTTP.Caching
{
	public sealed class HTTPCacheMaintananceParams
	{
		public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
		{
		}
	}

	public static class HTTPCacheService
	{
		public static ulong GetCacheSize() => 0;
		public static int GetCacheEntityCount() => 0;
		public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam) { }
		public static void BeginClear() { }
	}
}
