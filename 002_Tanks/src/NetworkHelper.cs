/*
 * Thin wrappers over Query.instance: requests pass through unchanged, and the host helpers return
 * the host part of a URL. new Uri throws on a malformed or relative URL.
 */
using System;
using Tanks;

public class NetworkHelper
{
	public static Query.RequestSession<T> SendReceiveData<T>(string method, string data, Action<T, string> onComplete = null, Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		return Query.instance.SendReceiveData(method, data, onComplete, onError, onFail);
	}

	public static string GetServerIp()
	{
		Uri uri = new Uri(Query.instance.url);
		return uri.Host;
	}

	public static string GetIpFromUrl(string url)
	{
		Uri uri = new Uri(url);
		return uri.Host;
	}
}
