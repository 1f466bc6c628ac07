/*
 * Holds the title, message, keyed payload and recipients of an app request, plus a callback that
 * receives how many requests went out and the request itself.
 */
using System.Collections.Generic;

public class CustomAppRequest
{
	public string title;
	public string msg;
    public Dictionary<string, object> requestData;
    public List<zUser> zUserRecipients;
    public CustomAppRequestCallback callback;

    public CustomAppRequest()
    {
        requestData = new Dictionary<string, object>();
    }

    public delegate void CustomAppRequestCallback(int nRequests, CustomAppRequest request);
}
