/*
 * Empty plain class that declares no members and holds no state.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using UnityEngine;

public class CloudSaveDataFileSerializer
{

}
