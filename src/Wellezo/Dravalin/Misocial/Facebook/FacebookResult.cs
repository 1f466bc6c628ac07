using System.Collections.Generic;
using Facebook.Unity;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// What the Facebook SDK answered to a call: an error text when it failed, the raw answer and
    /// its parsed form, and whether the player cancelled.
    /// </summary>
    public class FacebookResult
    {
        public FacebookResult(IResult result)
        {
            Error = result.Error;
            Text = result.RawResult;
            ResultDictionary = result.ResultDictionary;
            Cancelled = result.Cancelled;
        }

        public string Error { get; private set; }

        public string Text { get; private set; }

        public IDictionary<string, object> ResultDictionary { get; private set; }

        public bool Cancelled { get; private set; }

        public bool IsSuccessful
        {
            get { return Error == null && !Cancelled; }
        }

        /// <summary>
        /// A value of the parsed answer, or null.
        /// </summary>
        public object Get(string key)
        {
            object value;
            return ResultDictionary != null && ResultDictionary.TryGetValue(key, out value) ? value : null;
        }

        public override string ToString()
        {
            return Error ?? (Cancelled ? "cancelled" : Text);
        }
    }
}
