/*
 * A batch handler whose callback takes a bool, named as a request for retry.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Core.Util
{
    public delegate void RunJobRetryDelegate<T>(IEnumerable<T> jobs, Action<bool> callbackWithRetry);
}
