// Stand-in for Unity's web requests, WWW and scene loading (not Unity): requests are real HTTP,
// finishing in the background; a coroutine waiting on one goes on in a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class DownloadHandler {
		public byte[] data { get; internal set; }
		public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
		internal float fraction;
		public UnityWebRequest webRequest { get; internal set; }
		public override float progress { get { return isDone ? 1 : fraction; } }
	}

	public class UnityWebRequest {
		static readonly HttpClient client = new HttpClient();
		readonly HttpRequestMessage request;
		HttpResponseMessage response;
		public string url { get; private set; }
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public DownloadHandler downloadHandler { get; private set; }

		UnityWebRequest(string url, HttpMethod method, HttpContent body) {
			this.url = url;
			request = new HttpRequestMessage(method, url) { Content = body };
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, HttpMethod.Get, null); }
		/// <summary>The string is sent URL-escaped, as a form.</summary>
		public static UnityWebRequest Post(string uri, string postData) {
			return new UnityWebRequest(uri, HttpMethod.Post, new StringContent(Uri.EscapeDataString(postData ?? ""), Encoding.UTF8, "application/x-www-form-urlencoded"));
		}
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static UnityWebRequest Put(string uri, string bodyData) {
			return new UnityWebRequest(uri, HttpMethod.Put, new ByteArrayContent(Encoding.UTF8.GetBytes(bodyData)));
		}

		/// <summary>
		/// A content header such as Content-Type is refused by request.Headers and silently dropped
		/// here, whereas Unity sends it with the request.
		/// </summary>
		public void SetRequestHeader(string name, string value) { request.Headers.TryAddWithoutValidation(name, value); }

		public string GetResponseHeader(string name) {
			IEnumerable<string> values;
			return response != null && response.Headers.TryGetValues(name, out values) ? string.Join(",", values) : null;
		}

		public UnityWebRequestAsyncOperation SendWebRequest() {
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
			Task.Run(async () => {
				try {
					response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
					responseCode = (long)response.StatusCode;
					long? length = response.Content.Headers.ContentLength;
					MemoryStream body = new MemoryStream();
					Stream stream = await response.Content.ReadAsStreamAsync();
					byte[] buffer = new byte[8192];
					for (int n; (n = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0;) {
						body.Write(buffer, 0, n);
						if (length > 0) op.fraction = (float)body.Length / length.Value;
					}
					downloadHandler.data = body.ToArray();
					if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
				} catch (Exception ex) {
					error = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
				}
				// Set from a worker thread, so isDone can turn true in the middle of a frame,
				// whereas Unity updates it on the main thread.
				op.isDone = true;
			});
			return op;
		}
	}
}

namespace UnityEngine {
	using UnityEngine.Networking;

	public class WWW {
		readonly UnityWebRequest request;
		readonly AsyncOperation operation;
		public WWW(string url) {
			request = UnityWebRequest.Get(url);
			operation = request.SendWebRequest();
		}
		public bool isDone { get { return operation.isDone; } }
		public string error { get { return request.error; } }
		public string text { get { return request.downloadHandler.text; } }
		public byte[] bytes { get { return request.downloadHandler.data; } }
		/// <summary>The image that came; an 8x8 blank one when none did.</summary>
		public Texture2D texture {
			get {
				Texture2D t = new Texture2D(8, 8);
				t.LoadImage(bytes);
				return t;
			}
		}
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }

	public struct Scene {
		public string name { get; internal set; }
	}

	/// <summary>No scene files exist here: a load completes at once and records the scene's name.</summary>
	public static class SceneManager {
		static Scene active;
		public static Scene GetActiveScene() { return active; }
		/// <summary>
		/// The mode is ignored, so Additive also renames the active scene, whereas in Unity an
		/// additive load leaves the active scene as it was.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			active = new Scene { name = sceneName };
			return new AsyncOperation { isDone = true };
		}
	}
}
