using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace FitnessSyncerLibrary
{
	/// <summary>
	/// Every request of the library goes through here. The setting ACTIVITYLOG_URL, when set, replaces
	/// the scheme, host and port of each request URL; path and query stay.
	/// </summary>
	public static class WebServiceQuery
	{
		private static HttpClient client = new HttpClient();

		public static string makeRequest(string url) {
			return makeRequest(HttpMethod.Get, url, null, null);
		}

		/// <summary>
		/// Returns the body; a refused request throws an HttpRequestException with its status code.
		/// </summary>
		public static string makeRequest(HttpMethod method, string url, HttpContent content, string accessToken) {
			HttpRequestMessage request = new HttpRequestMessage(method, redirect(url));
			request.Content = content;
			if (accessToken != null) {
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			}
			HttpResponseMessage response = client.Send(request);
			string body = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
			if (!response.IsSuccessStatusCode) {
				throw new HttpRequestException(url + ": " + (int)response.StatusCode + " " + body, null, response.StatusCode);
			}
			return body;
		}

		private static Uri redirect(string url) {
			string setting = Environment.GetEnvironmentVariable("ACTIVITYLOG_URL");
			if (string.IsNullOrEmpty(setting)) {
				return new Uri(url);
			}
			Uri target = new Uri(setting);
			UriBuilder builder = new UriBuilder(url);
			builder.Scheme = target.Scheme;
			builder.Host = target.Host;
			builder.Port = target.Port;
			return builder.Uri;
		}
	}
}
