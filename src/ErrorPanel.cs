/*
 * Empty MonoBehaviour marked with ExecuteInEditMode; it has no members.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ErrorPanel : MonoBehaviour
{
}
