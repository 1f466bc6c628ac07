using System;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Misocial.Common {

	/** Result when attempting to login to a \link Wellezo.Dravalin.Misocial.Common.IChannel IChannel\endlink. Ex. result when \link Wellezo.Dravalin.Misocial.Common.DefaultAuthFlow.Connect Connect\endlink() is called.
	 */
	public class ConnectResult : Result<ConnectError> {

		/** Snid used. */
		public Snid Snid { get; private set; }

		/** Creates success ConnectResult. */
		public ConnectResult(Snid snid) {
			// Success form: no error info, only the Snid, so callers know which channel the result
			// is for.
			Snid = snid;
		}

		/** Create an error ConnectResult. */
		public ConnectResult(ConnectError error, Snid snid, string message = null, ErrorInfo innerError = null, Exception e = null)
			: base(new ErrorInfo<ConnectError>(error, message, innerError, e)) {
			// The error form keeps the Snid too, with the message, inner error and exception
			// wrapped in ErrorInfo.
			Snid = snid;
		}
	}

}
