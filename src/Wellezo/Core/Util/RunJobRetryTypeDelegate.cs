/*
 * A batch handler whose callback reports a BatchRetryType: None, CountedRetry or UncountedRetry.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Core.Util
{
    public delegate void RunJobRetryTypeDelegate<T>(IEnumerable<T> jobs, Action<BatchRetryType> callbackWithRetry);
}
