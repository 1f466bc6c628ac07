/*
 * Adds an email contact through one JSON POST and turns the reply into a Result of
 * AddContactError. AddContact sends the address, optionally under the caller's session, then hands
 * the reply to ServiceUtils.ExtractResponse along with a static table of known server errors and
 * two fallback codes. A reply that parses is judged by its status flag alone.
 */
using System.Collections.Generic;
using Wellezo.Dravalin.Services.Common;

using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;

namespace Wellezo.Dravalin.Services.Email {
	/// This is a concrete implementation of the Email Service for versions of 
	/// games that were developed using JSON HTTP requests.
	public class EmailServiceJson : IEmailService
	{
		private readonly IServiceClient serviceClient;
		/// <summary>
		/// Keys join a server error code and its message with a pipe, each mapped to the
		/// AddContactError it becomes; it is read only through ExtractResponse in AddContact, which
		/// is also handed AddContactError.Unknown and InternalError.
		/// </summary>
		private static readonly Dictionary<string, object> addContactErrors = new Dictionary<string, object> {
			{ "email.108|Error: Invalid email contact", AddContactError.InvalidEmail },
			{ "auth.forbidden|The api call 'email.addcontact' was not made in the correct auth context.", AddContactError.WrongAuthContext }
		};
		private static readonly Logger log = new Logger(typeof(EmailServiceJson));

		/// <summary>
		/// Creates the Email Service, must pass in the IServiceClient
		/// </summary>
		public EmailServiceJson(IServiceClient serviceClient)
		{
			this.serviceClient = serviceClient;
		}

		public System.Threading.Tasks.Task<Result<AddContactError>> AddContact(ServiceSession session, string email)
		{
			string endpoint = "/email/addContact";
			Dictionary<string, object> body = new Dictionary<string, object>();
			body.Add("email", email);
			
			var request = serviceClient.RequestJson( endpoint, WebMethod.Post, body, session);

			return request.CallbackAndForwardErrors(task => {
				ServiceClientResult<Dictionary<string, object>> response = task.Result;

				return ServiceUtils.ExtractResponse(response, addContactErrors, AddContactError.Unknown, AddContactError.InternalError, json => {
				    // A true status gives Success and false gives StatusFalse; if status is
				    // missing or not a bool, GetBoolOrThrow throws inside this callback instead of
				    // returning a result.
				    return json.GetBoolOrThrow("status") ? Result<AddContactError>.Success() : Result<AddContactError>.Error(AddContactError.StatusFalse);
				}, error => {
					return Result<AddContactError>.Error(error);
				});
			});
		}

	}
}
