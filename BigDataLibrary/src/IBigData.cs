namespace BigDataLibrary
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// Contract for sending usage data to an analytics server. Configure must complete before other
	/// calls do anything; implementations may silently ignore calls made before then.
	/// </summary>
	public interface IBigData
	{
		Task Configure(string url, string token, string appver);
		Task UserConsent(bool agree); 
		void SetTraceEnable(bool enable); 
		void EnableDebugMode(bool enable);
		void UserDetails(string key, string value);
		Task StartSession();
		Task EndSession();
		Task RecordEvent(string eventName, Dictionary<string, string> arguments = null, int executeTimes = 1);
		void BeginEvent(string eventName);
		Task EndEvent(string eventName, Dictionary<string, string> arguments = null);
		Task RecodView(string viewName);
		Task RecordCrash(Exception ex, Dictionary<string, string> arguments, bool fatal);
		void SetUserID(string id, bool merge); 
	}
}
