/*
 * A serializable set of resource paths for the puzzle-sharing popups and the post-game success
 * prefab.
 */
using System;

[Serializable]
public class PuzzleSharingConfig
{
    public string requestHelpPopup;
    public string requestReceivedPopup;
    public string helpReceivedPopup;
    public string statusPopup;
    public string postGameSuccessPrefab;
    public string askFriendsPopup;
}
