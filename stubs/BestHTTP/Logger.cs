// Stand-in for the BestHTTP HTTP client library: the logger interface (BestHTTP.Logger), which the
// program implements, and a default logger that writes nothing.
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
		Loglevels Level { get; set; }
		string FormatVerbose { get; set; }
		string FormatInfo { get; set; }
		string FormatWarn { get; set; }
		string FormatErr { get; set; }
		string FormatEx { get; set; }

		void Verbose(string division, string verb);
		void Information(string division, string info);
		void Warning(string division, string warn);
		void Error(string division, string err);
		void Exception(string division, string msg, Exception ex);
	}

	/// <summary>The logger HTTPManager starts with: it keeps its settings and writes nothing.</summary>
	public class DefaultLogger : ILogger
	{
		public Loglevels Level { get; set; } = Loglevels.Error;
		public string FormatVerbose { get; set; } = "[{0}]: {1}";
		public string FormatInfo { get; set; } = "[{0}]: {1}";
		public string FormatWarn { get; set; } = "[{0}]: {1}";
		public string FormatErr { get; set; } = "[{0}]: {1}";
		public string FormatEx { get; set; } = "[{0}]: {1}";

		public void Verbose(string division, string verb) { }
		public void Information(string division, string info) { }
		public void Warning(string division, string warn) { }
		public void Error(string division, string err) { }
		public void Exception(string division, string msg, Exception ex) { }
	}
}
