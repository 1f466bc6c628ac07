/*
 * Adapts Resources.LoadAsync to the AsyncLoadable shape. LoadAsync starts the request, and Wait
 * yields it so a coroutine resumes once loading completes. The properties read or set the
 * request's priority and asset.
 */
using System;
using System.Collections;
using UnityEngine;

public class ResourceRequestWrappeer : AsyncLoadable
{
    private ResourceRequest m_Request = null;

    //---------------------------------------------------------------------
    public int m_Priority
    {
        get
        {
            // Before LoadAsync there is no request, so priority reads as 0 and setting it is
            // ignored.
            return (m_Request == null) ? 0 : (m_Request).priority;
        }

        set
        {
            if (m_Request != null)
            {
                (m_Request).priority = value;
            }
        }
    } // m_Priority

    //---------------------------------------------------------------------
    public UnityEngine.Object m_Asset
    {
        get { return m_Request == null ? (UnityEngine.Object)null : m_Request.asset; }
    } // m_Asset

    //---------------------------------------------------------------------
    public void LoadAsync(string assetname)
    {
        m_Request = Resources.LoadAsync(assetname);
    }

    public IEnumerator Wait()
    {
        yield return m_Request;
    }
} // class ResourceRequestWrappeer
