/*
 * Holds an icon prefab and its colour, with no behaviour.
 */
using UnityEngine;

public class PuzzlePieceIcon : MonoBehaviour
{
    public GameObject m_IconPrefab;
    public Color m_IconColor;
}
