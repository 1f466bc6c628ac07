// Stand-in for the iTween tweening library: MoveTo/RotateTo with Hash arguments, run as a component over frames.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    private static readonly List<iTween> ms_oRunning = new List<iTween>();

    private string m_sType;
    private bool m_bLocal;
    private Vector3 m_vFrom, m_vTo;
    private float m_fTime, m_fElapsed;
    private string m_sEase;

    // "key", value, "key", value, ... as a Hashtable.
    public static Hashtable Hash(params object[] args)
    {
        Hashtable oHash = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
            oHash[args[i]] = args[i + 1];
        return oHash;
    }

    // args: "position" (Vector3), "islocal", "time" (s, default 1), "easeType" ("linear", "easeInOutQuad").
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, "move", "position", args);
    }

    // args: "rotation" (Euler angles), "islocal", "time", "easeType".
    public static void RotateTo(GameObject target, Hashtable args)
    {
        Launch(target, "rotate", "rotation", args);
    }

    // A new tween of a kind replaces the one of that kind already running on the object.
    private static void Launch(GameObject oTarget, string sType, string sKey, Hashtable args)
    {
        ms_oRunning.RemoveAll(t => t == null);
        foreach (iTween oOld in ms_oRunning.FindAll(t => t.gameObject == oTarget && t.m_sType == sType))
        {
            ms_oRunning.Remove(oOld);
            Destroy(oOld);
        }
        iTween oTween = oTarget.AddComponent<iTween>();
        oTween.m_sType = sType;
        oTween.m_bLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
        oTween.m_vTo = (Vector3)args[sKey];
        oTween.m_fTime = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
        oTween.m_sEase = args.ContainsKey("easeType") ? args["easeType"].ToString() : "linear";
        oTween.m_vFrom = oTween.Current();
        ms_oRunning.Add(oTween);
    }

    private void Update()
    {
        m_fElapsed += Time.deltaTime;
        float t = m_fTime > 0f ? Mathf.Clamp01(m_fElapsed / m_fTime) : 1f;
        if (m_sEase == "easeInOutQuad")
            t = t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
        if (m_sType == "move")
            Apply(Vector3.Lerp(m_vFrom, m_vTo, t));
        else
            Apply(new Vector3(LerpAngle(m_vFrom.x, m_vTo.x, t), LerpAngle(m_vFrom.y, m_vTo.y, t), LerpAngle(m_vFrom.z, m_vTo.z, t)));
        if (m_fElapsed >= m_fTime)
        {
            ms_oRunning.Remove(this);
            Destroy(this);
        }
    }

    private Vector3 Current()
    {
        if (m_sType == "move")
            return m_bLocal ? transform.localPosition : transform.position;
        return m_bLocal ? transform.localEulerAngles : transform.eulerAngles;
    }

    private void Apply(Vector3 v)
    {
        if (m_sType == "move")
        {
            if (m_bLocal) transform.localPosition = v; else transform.position = v;
        }
        else if (m_bLocal) transform.localEulerAngles = v;
        else transform.eulerAngles = v;
    }

    // Along the shorter way round.
    private static float LerpAngle(float a, float b, float t)
    {
        float d = ((b - a) % 360f + 540f) % 360f - 180f;
        return a + d * t;
    }
}
