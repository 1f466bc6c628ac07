/*
 * Component that only exposes a label reference and has no behaviour of its own.
 */
using UnityEngine;

public class UIExtraMovesPop : MonoBehaviour {
    public UILabel m_Label = null;
}
