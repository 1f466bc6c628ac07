/*
 * A handler for a batch of jobs, given an Action callback with no arguments.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Core.Util
{
    public delegate void RunJobDelegate<T>(IEnumerable<T> jobs, Action callback);
}
