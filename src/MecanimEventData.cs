/*
 * Stores an array of event entries and one object reference, with no behaviour.
 */
using System;
using UnityEngine;

public class MecanimEventData : MonoBehaviour {
    public MecanimEventDataEntry[] data;
    public UnityEngine.Object lastEdit = null;
}
