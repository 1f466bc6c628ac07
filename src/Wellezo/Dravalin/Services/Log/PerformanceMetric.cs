/*
 * Defines the performance metric payloads that the log service sends, each pairing a fixed Metric
 * name with a ToJson dictionary of string fields. Device fields live in an abstract base whose
 * ToJson skips empty values, while subclasses call base.ToJson and then add their own keys
 * unconditionally, so those keys appear even when null. The app info and demographic metrics stand
 * alone and emit every field. LogService uses Metric in the request path for a single metric and
 * as a "metric" key on each item in a batch.
 */
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Log {
	/// <summary>
	/// Base for metrics that carry optional device details; subclasses supply Metric and extend
	/// ToJson.
	/// </summary>
	public abstract class PerformanceMetricWithDeviceInfo : IPerformanceMetric {

		public string BuildId { get; set; }
		public string DeviceManufacturer { get; set; }
		public string DeviceMemoryMB { get; set; }
		public string DeviceModel { get; set; }
		public string DeviceSKU { get; set; }
		public string DeviceType { get; set; }
		public string NetworkCarrier { get; set; }

		public abstract string Metric { get; }

		protected PerformanceMetricWithDeviceInfo() {
		}

		/// <summary>
		/// Starts a fresh dictionary and adds a device key only when its value is non-null and
		/// non-empty; with no device field set it returns an empty dictionary that overrides then
		/// fill.
		/// </summary>
		public virtual Dictionary<string, object> ToJson() {
			var dictionary = new Dictionary<string, object>(0);

			if(!string.IsNullOrEmpty(BuildId)) {
				dictionary["buildId"] = BuildId;
			}
			if(!string.IsNullOrEmpty(DeviceManufacturer)) {
				dictionary["deviceManufacturer"] = DeviceManufacturer;
			}
			if(!string.IsNullOrEmpty(DeviceMemoryMB)) {
				dictionary["deviceMemoryMB"] = DeviceMemoryMB;
			}
			if(!string.IsNullOrEmpty(DeviceModel)) {
				dictionary["deviceModel"] = DeviceModel;
			}
			if(!string.IsNullOrEmpty(DeviceSKU)) {
				dictionary["deviceSKU"] = DeviceSKU;
			}
			if(!string.IsNullOrEmpty(DeviceType)) {
				dictionary["deviceType"] = DeviceType;
			}
			if(!string.IsNullOrEmpty(NetworkCarrier)) {
				dictionary["networkCarrier"] = NetworkCarrier;
			}

			return dictionary;
		}
	}

	/// <summary>
	/// Adds load-time fields on top of the device fields and leaves Metric to subclasses such as
	/// PerformanceMetricComplete.
	/// </summary>
	public abstract class PerformanceMetricWithLoadTime : PerformanceMetricWithDeviceInfo {
		public string DefconId { get; set; }
		public string LoadDataType { get; set; }
		public string LoadTimeMS { get; set; }
		public string SessionId { get; set; }
		public string SkillLevel { get; set; }

		protected PerformanceMetricWithLoadTime() : base() {
		}

		/// <summary>
		/// Uses the indexer, so these five keys are always written, nulls included, after the
		/// filtered device keys; none of them collides with a base key.
		/// </summary>
		public override Dictionary<string, object> ToJson() {
			var dictionary = base.ToJson();

			dictionary["defconId"] = DefconId;
			dictionary["loadDataType"] = LoadDataType;
			dictionary["loadTimeMS"] = LoadTimeMS;
			dictionary["sessionId"] = SessionId;
			dictionary["skillLevel"] = SkillLevel;

			return dictionary;
		}
	}

	/// <summary>
	/// Standalone metric named app_info that carries no device fields.
	/// </summary>
	public class PerformanceMetricAppInfo : IPerformanceMetric {
		public string AppBuildNumber { get; set; }
		public string AppVersion { get; set; }
		public string BuildId { get; set; }
		public string GameSKU { get; set; }
		public string Metric {
			get {
				return "app_info";
			}
		}

		public PerformanceMetricAppInfo() {
		}

		/// <summary>
		/// Each key is added exactly once to a new dictionary, so Add cannot throw here; unset
		/// properties are still sent as null values.
		/// </summary>
		public Dictionary<string, object> ToJson() {
			var dictionary = new Dictionary<string, object>();

			dictionary.Add("appBuildNumber", AppBuildNumber);
			dictionary.Add("appVersion", AppVersion);
			dictionary.Add("buildId", BuildId);
			dictionary.Add("gameSKU", GameSKU);

			return dictionary;
		}
	}

	/// <summary>
	/// Frame-time and memory readings for a level, sent as between_levels together with the
	/// filtered device fields.
	/// </summary>
	public class PerformanceMetricBetweenLevels : PerformanceMetricWithDeviceInfo {
		public string AvgFrameTime { get; set; }
		public string Defcon { get; set; }
		public string LevelId { get; set; }
		public string MaxFrameTime { get; set; }
		public string MemUsage { get; set; }
		public string SessionId { get; set; }
		public override string Metric {
			get { 
				return "between_levels";
			}
		}

		public PerformanceMetricBetweenLevels() {
		}

		/// <summary>
		/// The six level keys are written unconditionally after base.ToJson; with no device field
		/// set and only LevelId = "3", the result holds levelId "3" and five keys with null values.
		/// </summary>
		public override Dictionary<string, object> ToJson() {
			var dictionary = base.ToJson();

			dictionary["avgFrameTime"] = AvgFrameTime;
			dictionary["defcon"] = Defcon;
			dictionary["levelId"] = LevelId;
			dictionary["maxFrameTime"] = MaxFrameTime;
			dictionary["memUsage"] = MemUsage;
			dictionary["sessionId"] = SessionId;

			return dictionary;
		}
	}

	/// <summary>
	/// Adds nothing beyond the name complete, so its payload is exactly the load-time and device
	/// fields.
	/// </summary>
	public class PerformanceMetricComplete : PerformanceMetricWithLoadTime {
		public override string Metric {
			get {
				return "complete";
			}
		}

		public PerformanceMetricComplete() : base() {
		}
	}

	/// <summary>
	/// Standalone metric named demographic holding seventeen profile fields as strings.
	/// </summary>
	public class PerformanceMetricDemographic : IPerformanceMetric {
		public string AgeMax { get; set; }
		public string AgeMin { get; set; }
		public string Birthdate { get; set; }
		public string City { get; set; }
		public string Country { get; set; }
		public string Email { get; set; }
		public string EmailStatus { get; set; }
		public string FirstName { get; set; }
		public string Gender { get; set; }
		public string IpCountry { get; set; }
		public string LastName { get; set; }
		public string Locale { get; set; }
		public string Phone { get; set; }
		public string PictureUrl { get; set; }
		public string State { get; set; }
		public string Timezone { get; set; }
		public string UserName { get; set; }
		public string Metric {
			get {
				return "demographic";
			}
		}

		public PerformanceMetricDemographic() {
		}

		/// <summary>
		/// All seventeen keys are added, so unset fields appear with null values rather than being
		/// left out.
		/// </summary>
		public Dictionary<string, object> ToJson() {
			var dictionary = new Dictionary<string, object>();

			dictionary.Add("ageMax", AgeMax);
			dictionary.Add("ageMin", AgeMin);
			dictionary.Add("birthdate", Birthdate);
			dictionary.Add("city", City);
			dictionary.Add("country", Country);
			dictionary.Add("email", Email);
			dictionary.Add("emailStatus", EmailStatus);
			dictionary.Add("firstName", FirstName);
			dictionary.Add("gender", Gender);
			dictionary.Add("ipCountry", IpCountry);
			dictionary.Add("lastName", LastName);
			dictionary.Add("locale", Locale);
			dictionary.Add("phone", Phone);
			dictionary.Add("pictureUrl", PictureUrl);
			dictionary.Add("state", State);
			dictionary.Add("timezone", Timezone);
			dictionary.Add("userName", UserName);

			return dictionary;
		}
	}
}
