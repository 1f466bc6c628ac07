using System;
using System.Threading.Tasks;

namespace Wellezo.Dravalin.Misocial.Facebook
{
    /// <summary>
    /// Turns a Facebook wrapper call with a completion callback into a task.
    /// </summary>
    internal static class FacebookTasks
    {
        public static Task<FacebookResult> Run(Action<Action<FacebookResult>> call)
        {
            var source = new TaskCompletionSource<FacebookResult>();
            try
            {
                call(result => source.TrySetResult(result));
            }
            catch (Exception e)
            {
                source.TrySetException(e);
            }
            return source.Task;
        }
    }
}
