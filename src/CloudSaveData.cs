/*
 * Empty MonoBehaviour that declares no fields, methods or behaviour.
 */
using System.Security;
using System.Xml.Serialization;
using UnityEngine;

public class CloudSaveData : MonoBehaviour
{

}
