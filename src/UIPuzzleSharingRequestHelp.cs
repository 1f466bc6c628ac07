/*
 * An empty component that has no fields and no behavior of its own.
 */
using UnityEngine;
using zFriendFlix.Data;

public class UIPuzzleSharingRequestHelp : MonoBehaviour
{
}
