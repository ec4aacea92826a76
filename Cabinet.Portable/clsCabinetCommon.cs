using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cabinet.Portable
{
	/// <summary>What every call to the document server shares: the request, its checks and the token event.</summary>
	public static class clsCabinetCommon
	{
		public static class GlobalEvent
		{
			/// <summary>Raised on the caller's context when the server no longer knows the token.</summary>
			public static event EventHandler InvalidTokenEvent;

			internal static void RaiseInvalidToken() => InvalidTokenEvent?.Invoke(null, EventArgs.Empty);
		}

		internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

		/// <summary>True when the answer is an error; a rejected token also raises <see cref="GlobalEvent.InvalidTokenEvent"/>.</summary>
		public static bool CheckResponseForError(HttpResponseMessage response, string body)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				GlobalEvent.RaiseInvalidToken();
				return true;
			}
			return !response.IsSuccessStatusCode;
		}

		/// <summary>Throws the server's message when <paramref name="response"/> is an error.</summary>
		internal static async Task EnsureSuccessAsync(HttpResponseMessage response)
		{
			if (response.IsSuccessStatusCode)
				return;
			string body = await response.Content.ReadAsStringAsync();
			if (CheckResponseForError(response, body))
				throw new Exception(response.StatusCode == HttpStatusCode.Unauthorized
					? "Your session has ended, please sign in again."
					: string.IsNullOrWhiteSpace(body) ? response.ReasonPhrase : body);
		}

		/// <summary>POST {url}/api/{area}/{method} with the arguments as one JSON object, the token in a Token header; the answer is the result as JSON.</summary>
		internal static async Task<T> PostAsync<T>(string url, string token, CancellationToken ct, string area, string method, object args)
		{
			using (var request = new HttpRequestMessage(HttpMethod.Post, url.TrimEnd('/') + "/api/" + area + "/" + method))
			{
				request.Content = new StringContent(JsonConvert.SerializeObject(args ?? new object()), Encoding.UTF8, "application/json");
				if (!string.IsNullOrEmpty(token))
					request.Headers.Add("Token", token);
				using (var response = await Client.SendAsync(request, ct))
				{
					await EnsureSuccessAsync(response);
					string body = await response.Content.ReadAsStringAsync();
					return JsonConvert.DeserializeObject<T>(body);
				}
			}
		}
	}
}
