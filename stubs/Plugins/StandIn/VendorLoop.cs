// Stand-in helper (no vendor counterpart): delivers the vendor stand-ins' answers on a later frame, as native plug-ins do.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    internal class VendorLoop : MonoBehaviour
    {
        private static VendorLoop ms_oLoop;
        private static readonly List<Action> ms_oQueue = new List<Action>();

        // Runs the action during the next frame's Update. After the engine's world was reset the
        // old loop object is gone, and with it whatever was still queued for that world.
        public static void Post(Action fnAction)
        {
            if (ms_oLoop == null)
            {
                ms_oQueue.Clear();
                GameObject oObject = new GameObject("VendorStandInLoop");
                DontDestroyOnLoad(oObject);
                ms_oLoop = oObject.AddComponent<VendorLoop>();
            }
            ms_oQueue.Add(fnAction);
        }

        // Sends a message by name to the object a plug-in was told to call back, as native code does.
        public static void Send(string sObjectName, string sMethod, string sArg)
        {
            Post(delegate
            {
                GameObject oTarget = GameObject.Find(sObjectName);
                if (oTarget != null)
                    oTarget.SendMessage(sMethod, sArg, SendMessageOptions.DontRequireReceiver);
            });
        }

        private void Update()
        {
            Action[] aActions = ms_oQueue.ToArray();
            ms_oQueue.Clear();
            // One answer that throws does not stop the others; the first exception goes on to the
            // engine afterwards, the rest are logged.
            Exception oFirst = null;
            foreach (Action fnAction in aActions)
            {
                try { fnAction(); }
                catch (Exception e) { if (oFirst == null) oFirst = e; else Debug.LogException(e); }
            }
            if (oFirst != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(oFirst).Throw();
        }
    }
}
