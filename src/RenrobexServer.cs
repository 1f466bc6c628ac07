using System.Collections.Generic;
using Wellezo.Core.UnityUtil;
using Wellezo.Dravalin.Services.Common;

/// <summary>
/// Runs ZServerOperations against the game's own server, one at a time in the order queued, each
/// frame on the SDK's hidden object. The server sits under the services' base URL at "renrobex/";
/// requests carry the app id and the services session.
/// </summary>
public static class RenrobexServer
{
	private const string ms_sPath = "renrobex/";

	private static readonly Queue<ZServerOperation> ms_oQueue = new Queue<ZServerOperation>();
	private static ZServerOperation ms_oCurrent;
	private static HostBehaviour ms_oHost;

	public static void QueueOperation(ZServerOperation oOperation)
	{
		lock (ms_oQueue)
		{
			ms_oQueue.Enqueue(oOperation);
		}
		HostBehaviour oHost = HostBehaviour.Instance;
		if (ms_oHost != oHost)
		{
			ms_oHost = oHost;
			oHost.FrameUpdate += Process;
		}
	}

	private static void Process()
	{
		if (ms_oCurrent != null && !ms_oCurrent.Process())
		{
			return;
		}
		lock (ms_oQueue)
		{
			ms_oCurrent = ms_oQueue.Count > 0 ? ms_oQueue.Dequeue() : null;
		}
		if (ms_oCurrent == null)
		{
			return;
		}

		IServicesCommonPackage oServices = zpackages.ServicesCommon;
		if (oServices == null)
		{
			ms_oCurrent.Fail("services_not_ready");
			return;
		}
		Dictionary<string, string> oHeaders = new Dictionary<string, string>();
		oHeaders[ServiceClient.AppIdHeader] = oServices.Settings.WellezoAppId ?? string.Empty;
		ServiceSession oSession = oServices.Client.Session;
		if (oSession != null)
		{
			oHeaders[ServiceClient.ZidHeader] = oSession.Zid.ToString();
			oHeaders[ServiceClient.SnidHeader] = ((int)oSession.Snid).ToString();
			oHeaders[ServiceClient.SnuidHeader] = oSession.Snuid.ToString();
			oHeaders[ServiceClient.TokenHeader] = oSession.Token ?? string.Empty;
		}
		ms_oCurrent.Send(oServices.Settings.BaseUrl.TrimEnd('/') + "/" + ms_sPath, oHeaders);
	}
}
