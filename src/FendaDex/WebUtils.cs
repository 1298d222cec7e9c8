/*
 * Sends GET and POST requests to a server whose production and development host names come from a
 * JSON file in Resources, which is loaded once and cached. Both request helpers build an https URL
 * from the chosen host and the path. Send then applies the headers and timeout, logs the request
 * and starts it. On completion it logs any error, hands the request to the callback and disposes
 * it, so the callback must not keep the request for later.
 */
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using FendaDex.Persistence;

namespace FendaDex
{
	public static class WebUtils
	{
		#region Constants

		private const string LOG_TAG = "[WebUtils] ";
		private const string SERVER_SETTINGS_FILE_NAME = "TPServerSettings";
		private const string URL_FORMAT = "https://{0}{1}";
		private const int DEFAULT_TIMEOUT = 30;

		#endregion

		#region Fields

		/// <summary>
		/// Not applied automatically: a caller must pass this dictionary, or its own, as the
		/// headers argument.
		/// </summary>
		public static readonly Dictionary<string, string> baseHeader = new Dictionary<string, string>
		{
			{ "Content-Type", "application/json" },
			{ "Accept", "application/json" }
		};

		private static ServerSettings serverSettings;

		#endregion

		#region Public Methods

		public static void PostRequestTPServer(string path, byte[] body, Dictionary<string, string> headers,
			Action<UnityWebRequest> callback, bool useDevServer = false, int timeout = DEFAULT_TIMEOUT)
		{
			UnityWebRequest request = new UnityWebRequest(BuildUrl(path, useDevServer), UnityWebRequest.kHttpVerbPOST,
				new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
			Send(request, headers, callback, timeout);
		}

		public static void GetRequestTPServer(string path, Dictionary<string, string> headers,
			Action<UnityWebRequest> callback, bool useDevServer = false, int timeout = DEFAULT_TIMEOUT)
		{
			UnityWebRequest request = UnityWebRequest.Get(BuildUrl(path, useDevServer));
			Send(request, headers, callback, timeout);
		}

		public static bool HasError(UnityWebRequest request)
		{
			// A null request counts as an error, as does a network or HTTP failure or a non-empty
			// error string, so callers can test the callback's argument without checking it for
			// null first.
			return request == null || request.isNetworkError || request.isHttpError || !string.IsNullOrEmpty(request.error);
		}

		#endregion

		#region Private Methods

		private static void Send(UnityWebRequest request, Dictionary<string, string> headers,
			Action<UnityWebRequest> callback, int timeout)
		{
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> header in headers)
				{
					request.SetRequestHeader(header.Key, header.Value);
				}
			}
			// UnityWebRequest.timeout is in seconds, and 0 means no timeout.
			request.timeout = timeout;

			FenleLix.Log(LOG_TAG + request.method + " " + request.url);
			request.SendWebRequest().completed += operation =>
			{
				try
				{
					if (HasError(request))
					{
						FenleLix.Log(LOG_TAG + string.Format("{0} {1} failed: {2} {3}",
							request.method, request.url, request.responseCode, request.error));
					}

					if (callback != null)
					{
						callback(request);
					}
				}
				finally
				{
					// Disposed in a finally block, so the request is released even if the callback
					// throws. The callback must read everything it needs before it returns.
					request.Dispose();
				}
			};
		}

		private static string BuildUrl(string path, bool useDevServer)
		{
			ServerSettings settings = GetServerSettings();
			string host = useDevServer ? settings.developmentHost : settings.productionHost;
			IPAddress address;
			if (string.IsNullOrEmpty(host))
			{
				FenleLix.LogError(LOG_TAG + string.Format("No {0} server host in Resources/{1}.",
					useDevServer ? "development" : "production", SERVER_SETTINGS_FILE_NAME));
			}
			else if (IPAddress.TryParse(host, out address))
			{
				FenleLix.LogError(LOG_TAG + "The server must be named by its host name, not by an IP address: " + host);
				host = string.Empty;
			}

			// Ensures exactly one leading slash: "v1/items" becomes "/v1/items" and an empty path
			// becomes "/".
			if (string.IsNullOrEmpty(path) || path[0] != '/')
			{
				path = "/" + path;
			}

			return string.Format(URL_FORMAT, host, path);
		}

		private static ServerSettings GetServerSettings()
		{
			// Cached after the first call, including the empty fallback, so a missing or
			// unreadable file is reported only once.
			if (serverSettings != null)
			{
				return serverSettings;
			}

			TextAsset settingsText = Resources.Load<TextAsset>(SERVER_SETTINGS_FILE_NAME);
			if (settingsText != null)
			{
				serverSettings = TPObjectSerializer.Instance.DeserializeFromJson<ServerSettings>(settingsText.text);
			}

			if (serverSettings == null)
			{
				FenleLix.LogError(LOG_TAG + "Could not read Resources/" + SERVER_SETTINGS_FILE_NAME + ".");
				serverSettings = new ServerSettings();
			}

			return serverSettings;
		}

		#endregion

		private class ServerSettings
		{
			[TPSerializeName("production_host")] public string productionHost;
			[TPSerializeName("development_host")] public string developmentHost;
		}
	}
}
