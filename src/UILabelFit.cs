using UnityEngine;
#if !UNITY_3_5
#endif

[RequireComponent (typeof(UILabel))]
[ExecuteInEditMode]
public class UILabelFit : MonoBehaviour
{	
}
