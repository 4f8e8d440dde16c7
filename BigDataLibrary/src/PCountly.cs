namespace BigDataLibrary
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Threading.Tasks;

	public class PCountly : IBigData
	{
		string dllpath;
		Assembly assembly;
		Type countly;
		object Instance;
		Type countlyTyp;
		/// <summary>
		/// Loads Countly.dll from this library's own folder, where the direct calls below find it too,
		/// not from the working directory. Any failure is swallowed, leaving Instance null so every
		/// later call returns early.
		/// </summary>
		public async Task Configure(string url, string token, string appver)
		{
			try
			{
				dllpath = Path.Combine(Path.GetDirectoryName(typeof(PCountly).Assembly.Location), "Countly.dll");
				assembly = Assembly.LoadFrom(dllpath);
				Type configTyp = assembly.GetType("CountlySDK.Entities.CountlyConfig");
				object config = Activator.CreateInstance(configTyp);
				config.GetType().GetField("serverUrl").SetValue(config, url);
				config.GetType().GetField("appKey").SetValue(config, token);
				config.GetType().GetField("appVersion").SetValue(config, appver);
				// With consent required, nothing is tracked until UserConsent grants features.
				config.GetType().GetField("consentRequired").SetValue(config, true);
				countly = assembly.GetType("CountlySDK.Countly");
				Instance = countly.GetProperty("Instance").GetValue(null, null);
				countlyTyp = Instance.GetType();
				MethodInfo method = countlyTyp.GetMethod("Init");
				await (Task)method.Invoke(Instance, new object[] { config });
			}
			catch (Exception)
			{

			}

		}
		public async Task UserConsent(bool agree)
		{
			if (Instance == null) return;

			// The "+" names a nested enum type, the form reflection needs to find ConsentFeatures
			// inside CountlyBase.
			Type consentfeaturesTyp = assembly.GetType("CountlySDK.CountlyCommon.CountlyBase+ConsentFeatures");
			// The same flag is applied to all six features, so consent is all-or-nothing.
			var feature = new Dictionary<object, bool>
			{
				{Enum.Parse(consentfeaturesTyp,"Crashes"), agree },
				{Enum.Parse(consentfeaturesTyp,"Events"), agree},
				{Enum.Parse(consentfeaturesTyp,"Location"), agree},
				{Enum.Parse(consentfeaturesTyp,"Sessions"), agree},
				{Enum.Parse(consentfeaturesTyp,"Users"), agree},
				{Enum.Parse(consentfeaturesTyp,"Views"), agree }
			};
			// SetConsent takes a dictionary keyed by ConsentFeatures itself.
			var features = (System.Collections.IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(consentfeaturesTyp, typeof(bool)));
			foreach (var item in feature) features.Add(item.Key, item.Value);
			var method = countlyTyp.GetMethod("SetConsent");
			await (Task)method.Invoke(Instance, new object[] { features });
		}
		public void SetTraceEnable(bool enable)
		{
		}
		public void EnableDebugMode(bool enable)
		{
			// Checks countly rather than Instance, so this works once the type has been resolved,
			// even if Init failed.
			if (null == countly) return;
			var isLogEnable = countly.GetProperty("IsLoggingEnabled");
			isLogEnable.SetValue(null, enable, null);
		}
		public void UserDetails(string key, string value)
		{

			if (Instance == null) return;

			// UserDetails is read as a static property declared on the base of the Countly type.
			var userDetails = countly.BaseType.GetProperty("UserDetails").GetValue(null, null); // UserDetails

			Type userTyp = userDetails.GetType();

			var customProperty = userTyp.BaseType.GetProperty("Custom");
			var custom = customProperty.GetValue(userDetails, null); //UserDetails.Custom
			Type customType = custom.GetType();
			// Each call adds one custom key/value pair to UserDetails.Custom.
			var addMethod = customType.GetMethod("Add");
			addMethod.Invoke(custom, new object[] { key, value });
		}
		public async Task StartSession()
		{
			// Checks countly, not Instance, so the Invoke target may still be null if the Instance
			// lookup failed.
			if (null == countly) return;
			var methodSessionBegin = countlyTyp.GetMethod("SessionBegin");
			await (Task)methodSessionBegin.Invoke(Instance, null);
		}
		public async Task EndSession()
		{
			if (Instance == null) return;
			// From here on the SDK is called directly, so this assembly needs a compile-time
			// reference to Countly as well as the runtime load.
			await CountlySDK.Countly.Instance.SessionEnd();
		}
		public async Task RecordEvent(string eventName, Dictionary<string, string> arguments = null, int executeTimes = 1)
		{
			if (Instance == null) return;

			// Segmentation and executeTimes are passed only when arguments are given; otherwise
			// the SDK's defaults apply.
			if (arguments != null)
			{
				CountlySDK.Segmentation segmentation = new CountlySDK.Segmentation();
				foreach (var argument in arguments)
				{
					segmentation.Add(argument.Key, argument.Value);
				}

				await CountlySDK.CountlyCommon.CountlyBase.RecordEvent(eventName, executeTimes, segmentation);
			}
			else
				await CountlySDK.CountlyCommon.CountlyBase.RecordEvent(eventName);
		}
		public void BeginEvent(string eventName)
		{
			if (Instance == null) return;
			CountlySDK.Countly.Instance.StartEvent(eventName);
		}

		public async Task EndEvent(string eventName, Dictionary<string, string> arguments = null)
		{
			if (Instance == null) return;

			if (arguments != null)
			{
				CountlySDK.Segmentation segmentation = new CountlySDK.Segmentation();
				foreach (var argument in arguments)
				{
					segmentation.Add(argument.Key, argument.Value);
				}
				await CountlySDK.Countly.Instance.EndEvent(eventName, segmentation);
			}
			else
				await CountlySDK.Countly.Instance.EndEvent(eventName);
		}
		public async Task RecodView(string viewName)
		{
			if (Instance == null) return;
			await CountlySDK.Countly.Instance.RecordView(viewName);
		}
		public async Task RecordCrash(Exception ex, Dictionary<string, string> arguments, bool fatal)
		{
			if (Instance == null) return;
			// Only the message and stack trace are sent, not the exception type or inner
			// exceptions.
			await CountlySDK.CountlyCommon.CountlyBase.RecordException(ex.Message, ex.StackTrace, arguments, fatal);
		}
		public void AddCrashBreadCrumb(string arg)
		{
			if (Instance == null) return;

			CountlySDK.Countly.Instance.AddCrashBreadCrumb(arg);

		}

		public void SetUserID(string id, bool merge)
		{
			if (Instance == null) return;
			CountlySDK.Countly.Instance.ChangeDeviceId(id, merge);
		}

		/// <summary>
		/// When enable is false, the location values are ignored and location is disabled instead.
		/// </summary>
		public void SetLocation(bool enable, string gpsLocation = null, string ipAddress = null, string country_code = null, string city = null)
		{
			if (Instance == null) return;
			if (enable)
			{
				CountlySDK.Countly.Instance.SetLocation(gpsLocation, ipAddress, country_code, city);
			}
			else
			{
				CountlySDK.Countly.Instance.DisableLocation();
			}
		}
	}
}
