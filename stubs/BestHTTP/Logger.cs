// Stand-in for the BestHTTP HTTP client library: the logger interface (BestHTTP.Logger), which the
// program implements.
using System;

namespace BestHTTP.Logger
{
	public enum Loglevels
	{
		All,
		Information,
		Warning,
		Error,
		Exception,
		None
	}

	public interface ILogger
	{
		Loglevels Level { get; }

		void Verbose(string division, string verb);
		void Information(string division, string info);
		void Warning(string division, string warn);
		void Error(string division, string err);
		void Exception(string division, string msg, Exception ex);
	}
}
