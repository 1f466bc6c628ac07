/*
 * Exposes the label that GuestSelection fills with the localized heading.
 */
using UnityEngine;

public class GuestSelectionManager : MonoBehaviour
{
    public UILabel m_GuestText;
}
