// Stand-in for the analytics SDK that BigDataLibrary's PCountly calls (namespace CountlySDK).
// Only the members PCountly calls, directly and by reflection, in the shapes those calls need.
// It keeps in memory what it is given, as far as the user's consent allows, and sends nothing.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CountlySDK.CountlyCommon;
using CountlySDK.Entities;

namespace CountlySDK
{
    /// <summary>
    /// Countly.Instance keeps what it is given in public lists and properties that tests read back.
    /// Each tracking method asks Allowed first, which refuses everything until Init has stored a
    /// config. The static CountlyBase methods forward to Instance's Record and RecordCrash.
    /// </summary>
    public class Segmentation : Dictionary<string, string>
    {
    }

    /// <summary>One recorded event, view or crash: its name, count and values.</summary>
    public class Recorded
    {
        public string Name;
        public int Count;
        public Dictionary<string, string> Values;
        public bool Fatal;
    }

    public class Countly : CountlyBase
    {
        public static Countly Instance { get; } = new Countly();

        public static bool IsLoggingEnabled { get; set; }

        public CountlyConfig Config { get; private set; }
        public bool SessionActive { get; private set; }
        public string DeviceId { get; private set; }
        public string[] Location { get; private set; }
        public Dictionary<ConsentFeatures, bool> Consent { get; } = new Dictionary<ConsentFeatures, bool>();
        public List<Recorded> Events { get; } = new List<Recorded>();
        public List<string> StartedEvents { get; } = new List<string>();
        public List<string> Views { get; } = new List<string>();
        public List<Recorded> Crashes { get; } = new List<Recorded>();
        public List<string> BreadCrumbs { get; } = new List<string>();

        /// <summary>True when the feature may be tracked: consent is not required, or it was given.</summary>
        public bool Allowed(ConsentFeatures feature)
        {
            return Config != null && (!Config.consentRequired || (Consent.TryGetValue(feature, out bool given) && given));
        }

        public Task Init(CountlyConfig config)
        {
            Config = config;
            return Task.CompletedTask;
        }

        public Task SetConsent(Dictionary<ConsentFeatures, bool> features)
        {
            foreach (var feature in features)
            {
                Consent[feature.Key] = feature.Value;
            }
            if (!Allowed(ConsentFeatures.Sessions))
            {
                SessionActive = false;
            }
            return Task.CompletedTask;
        }

        public Task SessionBegin()
        {
            SessionActive = Allowed(ConsentFeatures.Sessions);
            return Task.CompletedTask;
        }

        public Task SessionEnd()
        {
            SessionActive = false;
            return Task.CompletedTask;
        }

        public bool StartEvent(string key)
        {
            if (!Allowed(ConsentFeatures.Events) || StartedEvents.Contains(key))
            {
                return false;
            }
            StartedEvents.Add(key);
            return true;
        }

        public Task<bool> EndEvent(string key, Segmentation segmentation = null)
        {
            if (!StartedEvents.Remove(key))
            {
                return Task.FromResult(false);
            }
            return Record(key, 1, segmentation);
        }

        public Task<bool> RecordView(string name)
        {
            if (!Allowed(ConsentFeatures.Views))
            {
                return Task.FromResult(false);
            }
            Views.Add(name);
            return Task.FromResult(true);
        }

        public void AddCrashBreadCrumb(string breadCrumb)
        {
            if (Allowed(ConsentFeatures.Crashes))
            {
                BreadCrumbs.Add(breadCrumb);
            }
        }

        /// <summary>
        /// serverSideMerge is ignored here and only the id is stored, while the SDK acts on it when
        /// changing the id.
        /// </summary>
        public Task ChangeDeviceId(string deviceId, bool serverSideMerge)
        {
            DeviceId = deviceId;
            return Task.CompletedTask;
        }

        public void SetLocation(string gpsLocation, string ipAddress, string countryCode, string city)
        {
            Location = Allowed(ConsentFeatures.Location) ? new[] { gpsLocation, ipAddress, countryCode, city } : null;
        }

        public void DisableLocation()
        {
            Location = null;
        }

        internal Task<bool> Record(string key, int count, Dictionary<string, string> segmentation)
        {
            if (!Allowed(ConsentFeatures.Events))
            {
                return Task.FromResult(false);
            }
            Events.Add(new Recorded { Name = key, Count = count, Values = segmentation?.ToDictionary(s => s.Key, s => s.Value) });
            return Task.FromResult(true);
        }

        internal Task<bool> RecordCrash(string error, string stackTrace, Dictionary<string, string> customInfo, bool unhandled)
        {
            if (!Allowed(ConsentFeatures.Crashes))
            {
                return Task.FromResult(false);
            }
            Crashes.Add(new Recorded { Name = error + "\n" + stackTrace, Values = customInfo, Fatal = unhandled });
            return Task.FromResult(true);
        }
    }
}

namespace CountlySDK.CountlyCommon
{
    public class CountlyBase
    {
        public enum ConsentFeatures { Crashes, Events, Location, Sessions, Users, Views }

        public static CountlyUserDetails UserDetails { get; } = new CountlyUserDetails();

        public static Task<bool> RecordEvent(string key)
        {
            return Countly.Instance.Record(key, 1, null);
        }

        public static Task<bool> RecordEvent(string key, int count, Segmentation segmentation)
        {
            return Countly.Instance.Record(key, count, segmentation);
        }

        public static Task<bool> RecordException(string error, string stackTrace, Dictionary<string, string> customInfo, bool unhandled)
        {
            return Countly.Instance.RecordCrash(error, stackTrace, customInfo, unhandled);
        }
    }

    public class UserDetailsBase
    {
        public CustomInfo Custom { get; } = new CustomInfo();
    }

    public class CountlyUserDetails : UserDetailsBase
    {
    }
}

namespace CountlySDK.Entities
{
    public class CountlyConfig
    {
        public string serverUrl;
        public string appKey;
        public string appVersion;
        public bool consentRequired;
    }

    public class CustomInfo : Dictionary<string, string>
    {
    }
}
