using System;
using System.Collections.Generic;

namespace Wellezo.Core.Util
{
    /// <summary>
    /// The jobs of a batch about to be run.
    /// </summary>
    public class JobBatchEventArgs<T> : EventArgs
    {
        public JobBatchEventArgs(IEnumerable<CancelableJob<T>> jobs)
        {
            Jobs = jobs;
        }

        public IEnumerable<CancelableJob<T>> Jobs { get; private set; }
    }
}
