/*
 * Sends a livery report to the configured report URL as a multipart form with the image attached
 * as PNG, after stamping it with a timestamp and the database's secret key. The request runs as a
 * coroutine on this component. onFinish receives the response body only on HTTP 200, while
 * transport errors and any other status call onError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace BusSimulator.Modules.LiveryReporter
{
	public class LiveryReporterAPI : MonoBehaviour
    {
		public LiveryReporterAPI() { }

		void Awake()
		{
		}

		void Update()
        {
        }

		void OnPostRender()
		{
		}

		public void SendReport(SendReportRequest request, Action<string> onFinish, Action onError) 
		{
			// Unix seconds minus 12600 plus a jitter in [-30, 29], since the int Random.Range
			// excludes its upper bound; for 100000 seconds the result lands between 87370 and
			// 87429.
			int timestampResult = ((CalculateSeconds() - 12600) + UnityEngine.Random.Range(-30, 30));
			string timestampString = timestampResult.ToString();
			Debug.Log("timestamp:" + timestampString);
			request.timestamp = timestampString;
			request.secret_key = GameController.Instance.database.secretKey;

			string fileName = request.file_name;

			string url = GameController.Instance.database.gameConfig.multiplayer.apiURLConfig.liveryReportURL;

			StartCoroutine(IEPost(url, request, onFinish, onError)); 
		}

		IEnumerator IEPost(string url, SendReportRequest request, Action<string> onFinish, Action onError, Dictionary<string, string> headers = null) 
		{
			WWWForm form = new WWWForm();

			form.AddField("display_name", request.display_name);
			form.AddField("playfab_id", request.playfab_id);
			form.AddField("secret_key", request.secret_key);
			form.AddField("timestamp", request.timestamp);
			form.AddField("reason", request.reason);
			form.AddField("file_name", request.file_name);
			form.AddField("reporter", request.reporter);
			form.AddBinaryData("file", request.file, request.file_name, "image/png");

			UnityWebRequest www = UnityWebRequest.Post(url, form);
			// SendReport passes no headers, so only the form's own headers go out.
			if (headers != null)
			{
				foreach (var keyValuePair in headers) 
				{
					www.SetRequestHeader(keyValuePair.Key, keyValuePair.Value);
				}
			}

			yield return www.Send();

			if (www.isError)
			{
				Debug.LogError(www.error);
				onError.Invoke();
			} 
			else if(www.responseCode == 200)
			{
				onFinish.Invoke(www.downloadHandler.text);
			}
			else
			{
				Debug.LogError(www.responseCode);
				onError.Invoke();
			}
		}

		int CalculateSeconds() 
		{
			DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			DateTime currentEpochTime = DateTime.Now.ToUniversalTime();
			// Whole seconds since the Unix epoch in UTC; Convert.ToInt32 rounds the fractional
			// seconds rather than truncating them.
			TimeSpan elapsedTime = currentEpochTime.Subtract(epochStart);
			int epochTime = Convert.ToInt32(elapsedTime.TotalSeconds);
 
			return epochTime;
		}

		public class SendReportRequest
		{
			public string display_name;
			public string playfab_id;
			public string secret_key;
			public string timestamp;
			public string reason;
			public byte[] file;
			public string file_name;
			public string reporter;
		}

		/// <summary>
		/// Serializable so JsonUtility can fill status and msg from the server reply.
		/// </summary>
		[Serializable]
		public class ReportResult
		{
			public string status;
			public string msg;
		}
	}
}
