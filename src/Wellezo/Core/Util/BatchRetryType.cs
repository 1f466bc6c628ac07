namespace Wellezo.Core.Util
{
    /// <summary>
    /// Problems can lead to individual jobs being retried, which could be 
    /// dropped if they're failing repeatedly. What type of starting retry 
    /// count?
    /// </summary>
    public enum BatchRetryType
    {
        /// <summary>
        /// None is 0 and therefore the default. Inserting a member before it would change what an
        /// uninitialized value means.
        /// </summary>
        None,
        CountedRetry,
        UncountedRetry,
    }
}
