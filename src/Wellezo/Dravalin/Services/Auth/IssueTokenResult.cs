/*
 * Holds a session token and its UTC expiry on success; when built from an error through the base
 * Result, Token stays null and Expires stays default(DateTime).
 */
using System;
using Wellezo.Core.Util;

namespace Wellezo.Dravalin.Services.Auth
{
    /// <summary>
    /// A session token and when it expires (UTC).
    /// </summary>
    public class IssueTokenResult : Result<IssueTokenError>
    {
        public IssueTokenResult(string token, DateTime expires)
        {
            Token = token;
            Expires = expires;
        }

        public IssueTokenResult(ErrorInfo<IssueTokenError> error) : base(error)
        {
        }

        public string Token { get; private set; }

        public DateTime Expires { get; private set; }
    }
}
