using Wellezo.Dravalin.Services.Common;
using System.Threading.Tasks;

namespace Wellezo.Dravalin.Misocial.Common
{
    /// <summary>
    /// Class used to broker AuthFlow's ability to recognize when a linked account service (IChannel) has a different save file (scoped blob) than the primary account. Typically,
    /// this will result in the AuthFlow disconnecting the channel with the conflicting blob - leaving the app in the state of the primary save file. If a broker is set for the AuthFlow,
    /// the conflict is avoided by allowing the app to resolve the issue by choosing one blob or the other or combining them. If a conflict still occurs, AuthFlow enters a state where it is possible
    /// to present the choice to the user again, or revert back to the current primary blob.
    /// </summary>
    public interface IProgressiveAuthFlowBroker
    {
        /// <summary>
        /// Nullable: returns null when no locked Zid is set.
        /// </summary>
        Zid? GetBlobLockedZid();

        /// <summary>
        /// Records which account's save blob is locked.
        /// </summary>
        Task SetBlobLockedZid(Zid zid);

        /// <summary>
        /// Merges the local save into the remote channel's save rather than discarding either one.
        /// </summary>
        Task MergeLocalToRemote(IChannel remoteChannel);
    }
}
