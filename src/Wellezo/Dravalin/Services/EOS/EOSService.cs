using System;
using System.Collections.Generic;
using System.Text;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;
using Wellezo.Dravalin.Services.Common;


namespace Wellezo.Dravalin.Services.EOS {
	/// <summary>
	/// Client for the remote optimization service's assignment and event endpoints. The error table
	/// built in the constructor must stay in step with the code-to-enum conversion in GetError.
	/// </summary>
	public class EOSService : IEOSService {
		/// <summary>
		/// Instantiate the EOS Service. You likely want to just do this through the ServicesPackage.
		/// By default this will connect to the production environment.
		/// Set the environment argument for e.g. "test" while you are testing.
		/// </summary>
		public EOSService(IServiceClient serviceClient, ServicesSettings settings, IDeviceInfoDetector deviceInfoDetector,
				string environment = null)
		{
			this.serviceClient = serviceClient;
			this.settings = settings;
			this.deviceInfoDetector = deviceInfoDetector;
			this.environment = environment;

			// Maps each EOSServiceError name to upper-case words joined by underscores, for
			// example ImplementationError becomes "IMPLEMENTATION_ERROR". This table is handed to
			// ServiceUtils.ExtractResponse.
			this.serviceErrors = new Dictionary<string, object>(0);
			var enumValues = Enum.GetValues(typeof(EOSServiceError));

			foreach(var value in enumValues) {
				var errorString = value.ToString();                
				var sb = new StringBuilder(errorString.Length);

				for(int i = 0; i < errorString.Length; i++) {
					// An underscore goes before every upper-case letter except the first.
					// Consecutive capitals are each split.
					if(i > 0 && char.IsUpper(errorString[i])) sb.Append("_");
					sb.Append(char.ToUpperInvariant(errorString[i]));
				}

				// EOS specific error strings seem to be UPPERCASE_WITH_UNDERSCORES
				this.serviceErrors[ sb.ToString() ] = value;
			}

		}
		

		/// <summary>
		/// Do an assignments call to get experiment assignments
		/// You can optionally specify the user's zid if the user is not your current user, the default is the current ZSM user.
		/// attributes are the the optimize attributes 
		/// </summary>
		public System.Threading.Tasks.Task<AssignmentsResult> Assignments(IEnumerable<string> experiments, Dictionary<string, string> attributes, Zid? user) {
			// Each experiment name is wrapped as {"experiment": name}. An empty sequence still
			// sends an empty "assignments" list.
			var experimentsJson = new List<object>(0);
			foreach(var experiment in experiments) {
				experimentsJson.Add(new Dictionary<string, object> {
					{ "experiment", experiment }
				});
			}
			
			// JSON data goes into the body of the request.
			var body = new Dictionary<string, object> {
				{ "appId", settings.WellezoAppId },
				{ "clientId", (int) deviceInfoDetector.ClientId },
				{ "environment", environment },
				{ "debug", false },
				{ "zid", user == null ? serviceClient.Session.Zid.ToString() : user.Value.ToString() },
				{ "assignments", experimentsJson },
				{ "attributes", attributes }
			};


			// When user is null, the current session's zid is sent instead.
			return this.serviceClient.RequestJson(_assignmentsEndpoint, WebMethod.Post, body)
				// we have to use CallbackAndForwardErrors because TypeMapParser throws an exception if it fails to parse
				// this also treats Task<> result with an Error() Result<> value as an error, so we have to be careful that's the desired behavior
				.CallbackAndForwardErrors(task => {
					return ExtractEOSResponse(task.Result, json =>	{
						var results = json.GetListOrThrow<object>("data");
						var assignmentResults = new Dictionary<string, EOSAssignmentResult>(0);

						// Results are keyed by experiment name, so a repeated name in the response
						// overwrites the earlier entry.
						results.SafeForEach<Dictionary<string, object>>(experimentResult => {
							var experiment = experimentResult.GetStringOrThrow("experiment");
							var error = experimentResult.GetDictionary("error");
							
							if(error != null) {
								// A per-experiment error becomes an errored EOSAssignmentResult
								// here, and its errors are then discarded below. It does not fail
								// the whole call.
								ErrorInfo<AssignmentError> errorInfo = GetError(error, AssignmentError.Unknown);
								assignmentResults[experiment] = new EOSAssignmentResult(errorInfo);
							} else {
								
								string variant = experimentResult.GetStringOrThrow("variant");
								string payload = experimentResult.GetStringOrThrow("eventPayload");
								var variables = new Dictionary<string, string>(0);
								
								// "variables" is optional. Only string values are copied into the
								// result.
								experimentResult.GetDictionaryOrDefault("variables").SafeForEach<string>((key, val) => {
									variables[key] = val;
								});

								assignmentResults[experiment] = new EOSAssignmentResult(experiment, variant, variables, payload);
							}
							
							// Server-side errors are not errors in our implementation, they just mean
							// no variant is assigned (likely because we're not above that player's threshold),
							// so discard it.
							assignmentResults[experiment].DiscardErrors();
						});

						// Only built when the response has no top-level "error". Otherwise the
						// error callback below produces a failed AssignmentsResult.
						return new AssignmentsResult(assignmentResults);
					}, error => {
						return new AssignmentsResult(error);
					});
				});
		}

		/// <summary>
		/// Do a log event to report on the events to EOS
		/// </summary>
		public System.Threading.Tasks.Task<LogEventsResult> LogEvents(IEnumerable<EOSEvent> events, Zid? user) {
			var eventsJson = new List<object>(0);
			// Each event's type enum name is lower-cased for the wire format.
			foreach(var experimentEvent in events) {
				eventsJson.Add(new Dictionary<string, object> {
					{ "experiment", experimentEvent.Experiment },
					{ "type", experimentEvent.Type.ToString().ToLowerInvariant() },
					{ "eventPayload", experimentEvent.Payload },
					{ "attributes", experimentEvent.Attributes }
				});
			}

			// JSON data goes into the body of the request.
			var body = new Dictionary<string, object> {
				{ "appId", settings.WellezoAppId },
				{ "clientId", (int) deviceInfoDetector.ClientId },
				{ "debug", false },
				{ "zid", user == null ? serviceClient.Session.Zid.ToString() : user.Value.ToString() },
				{ "events", eventsJson }
			};


			return this.serviceClient.RequestJson(_eventsEndpoint, WebMethod.Post, body)
				// we have to use CallbackAndForwardErrors because TypeMapParser throws an exception if it fails to parse
				// this also treats Task<> result with an Error() Result<> value as an error, so we have to be careful that's the desired behavior
				.CallbackAndForwardErrors(task => {
					return ExtractEOSResponse(task.Result, json => {
						var results = json.GetListOrThrow<object>("data");
						var eventResults = new Dictionary<string, Result<LogEventError>>(0);

						// Keyed by experiment, so two events for the same experiment in one call
						// leave only the last reported outcome.
						results.SafeForEach<Dictionary<string, object>>(eventResult => {
							var experiment = eventResult.GetStringOrThrow("experiment");
							var success = eventResult.GetBoolOrThrow("success");

							if(success) {
								eventResults[experiment] = Result<LogEventError>.Success();
							} else {
								// An "error" string is required only when success is false. A
								// missing one throws and fails the whole call.
								var errorString = eventResult.GetStringOrThrow("error");
								// The server gives just a code here, so the ErrorInfo carries no
								// message.
								ErrorInfo<LogEventError> errorInfo = GetError<LogEventError>(errorString, null, LogEventError.Unknown);								
								eventResults[experiment] = Result<LogEventError>.Error(errorInfo);
							}
						});

						return new LogEventsResult(eventResults);
					}, error => {
						return new LogEventsResult(error);
					});
				});
		}

		/// <summary>
		/// A response can fail in two ways, and both reach errorFunc. ServiceUtils handles a failed
		/// request through serviceErrors. A parsed body can also carry an "error" object.
		/// </summary>
		private TResult ExtractEOSResponse<TResult>(ServiceClientResult<Dictionary<string, object>> content, Func<Dictionary<string, object>, TResult> successFunc, Func<ErrorInfo<EOSServiceError>, TResult> errorFunc) {
			return ServiceUtils.ExtractResponse(content, serviceErrors, EOSServiceError.Unknown, EOSServiceError.ImplementationError, json => {
				var error = json.GetDictionary("error");
				
				if(error != null) {
					ErrorInfo<EOSServiceError> errorInfo = GetError(error, EOSServiceError.Unknown);
					return errorFunc(errorInfo);
				}

				return successFunc(json);
			}, error => {
				return errorFunc(error);
			});
		}

		private static ErrorInfo<T> GetError<T>(Dictionary<string, object> errorDict, T unknownValue) {
			var message = errorDict.GetStringOrThrow("message");
			var errorString = errorDict.GetStringOrThrow("code");
			return GetError(errorString, message, unknownValue);
		}

		/// <summary>
		/// Converts an UPPER_SNAKE code to the enum member name: underscores are dropped and each
		/// word is capitalised. For example, "IMPLEMENTATION_ERROR" becomes "ImplementationError".
		/// This reverses the constructor's mapping.
		/// </summary>
		private static ErrorInfo<T> GetError<T>(string code, string message, T unknownValue) {
			var sb = new StringBuilder(code.Length);
			bool shouldUpper = true;
				
			for(int i = 0; i < code.Length; i++) {
				if(code[i] == '_') {
					shouldUpper = true;
					continue;
				}

				if(shouldUpper) {
					sb.Append(char.ToUpperInvariant(code[i]));
					shouldUpper = false;
				} else {
					sb.Append(char.ToLowerInvariant(code[i]));
				}
			}

			// A code naming no member of T, or an empty code, makes Enum.Parse throw
			// ArgumentException. It is then reported as unknownValue with the exception attached.
			try {
				var errorType = (T) Enum.Parse(typeof(T), sb.ToString());
				return new ErrorInfo<T>(errorType, message, null, null);
			} catch (System.ArgumentException ex) {
				var errorInfo = new ErrorInfo<T>(unknownValue, "Exception parsing error code.", null, ex);
				return errorInfo;
			}
		}

		private readonly IServiceClient serviceClient;
		private readonly ServicesSettings settings;
		private readonly string environment;
		private readonly Dictionary<string, object> serviceErrors;
		private readonly IDeviceInfoDetector deviceInfoDetector;
	
		private const string _assignmentsEndpoint = "optimize/v3/assignments";
		private const string _eventsEndpoint = "optimize/v3/events";
	}

	/// <summary>
	/// Holds one experiment's variant, variables and event payload, or the error the server gave
	/// for it.
	/// </summary>
	public class EOSAssignmentResult : Result<AssignmentError> {
		public string Experiment { get; private set; }
		public string Variant { get; private set; }
		public Dictionary<string, string> Variables { get; private set; }
		public string Payload { get; private set; }

		public EOSAssignmentResult(string experiment, string variant, Dictionary<string, string> variables, string payload) {
			Experiment = experiment;
			Variant = variant;
			Variables = variables;
			Payload = payload;
		}

		public EOSAssignmentResult(ErrorInfo<AssignmentError> error) : base(error) {}
	}

	/// <summary>
	/// Describes one experiment event sent by LogEvents. Type is sent lower-cased.
	/// </summary>
	public class EOSEvent {
		public string Experiment { get; private set; }
		public EOSEventType Type { get; private set; }
		public string Payload { get; private set; }
		public Dictionary<string, string> Attributes { get; private set; }

		public EOSEvent(string experiment, EOSEventType type, string payload, Dictionary<string, string> attributes) {
			this.Experiment = experiment;
			this.Type = type;
			this.Payload = payload;
			this.Attributes = attributes;
		}
	}

	/// <summary>
	/// Reports the overall call outcome. Assignments is set only on the success path.
	/// </summary>
	public class AssignmentsResult : Result<EOSServiceError> {
		public Dictionary<string, EOSAssignmentResult> Assignments { get; private set; }

		public AssignmentsResult(Dictionary<string, EOSAssignmentResult> assignments) {
			this.Assignments = assignments;
		}

		public AssignmentsResult(ErrorInfo<EOSServiceError> error) : base(error) {}
	}

	/// <summary>
	/// Reports the overall call outcome. LoggedEvents holds per-experiment results and is set only
	/// on the success path.
	/// </summary>
	public class LogEventsResult : Result<EOSServiceError> {
		public Dictionary<string, Result<LogEventError>> LoggedEvents { get; private set; }

		public LogEventsResult(Dictionary<string, Result<LogEventError>> loggedEvents) {
			this.LoggedEvents = loggedEvents;
		}

		public LogEventsResult(ErrorInfo<EOSServiceError> error) : base(error) {}
	}

}
