/*
 * Declares an empty ZGameEvent subclass whose type alone carries its meaning.
 */
using UnityEngine;

public class BadgeLocalFriends : ZGameEvent {

}
