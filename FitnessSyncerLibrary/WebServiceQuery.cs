using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace FitnessSyncerLibrary
{
	// Every request of the library goes through here. The setting ACTIVITYLOG_URL, when set, replaces
	// the scheme, host and port of each request URL.
	public static class WebServiceQuery
	{
		private static HttpClient client = new HttpClient();

		public static string makeRequest(string url) {
			return makeRequest(HttpMethod.Get, url, null, null);
		}

		// A refused request throws an HttpRequestException that holds the status code.
		public static string makeRequest(HttpMethod method, string url, HttpContent content, string accessToken) {
			HttpRequestMessage request = new HttpRequestMessage(method, url);
			string setting = Environment.GetEnvironmentVariable("ACTIVITYLOG_URL");
			if (!string.IsNullOrEmpty(setting)) {
				Uri target = new Uri(setting);
				request.RequestUri = new UriBuilder(url) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
			}
			request.Content = content;
			request.Headers.Authorization = accessToken == null ? null : new AuthenticationHeaderValue("Bearer", accessToken);
			HttpResponseMessage response = client.Send(request);
			string body = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
			if (!response.IsSuccessStatusCode) {
				throw new HttpRequestException(url + ": " + body, null, response.StatusCode);
			}
			return body;
		}
	}
}
