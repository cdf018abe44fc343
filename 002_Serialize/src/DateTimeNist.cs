/*
 * Reads the current time from a time server over HTTPS and parses its text reply, so callers such
 * as BannerTimer do not depend on the device clock. The Now getter makes a blocking request on
 * every read and returns DateTime.MinValue when the request fails with a WebException.
 */
using System;
using System.IO;
using System.Net;
using UnityEngine;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


public class DateTimeNist
{
		/// <summary>
		/// 時刻サーバーのURL
		/// </summary>
		public static string Url = "https://ntp-a1.nict.go.jp/cgi-bin/time";

		/// <summary>
		/// 現在の日付と時刻をNistから取得して返します
		/// 取得に失敗している場合、DateTimeの最小値を返します
		/// </summary>
		public static DateTime Now
		{
			get
			{
				DateTime nowTime = DateTime.MinValue;
				try
				{
					// ServicePointManager is process-wide, so this callback also applies to later
					// HTTPS requests made elsewhere.
					ServicePointManager.ServerCertificateValidationCallback = OnRemoteCertificateValidationCallback;

					HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
					// The request runs on the caller's frame, so a slow server holds it only this long.
					req.Timeout = 5000;
					req.ReadWriteTimeout = 5000;
					HttpWebResponse res = (HttpWebResponse)req.GetResponse();
					Stream stream = res.GetResponseStream();
					string str = new System.IO.StreamReader(stream).ReadToEnd();
					res.Close();
					// Removing the zone suffix and any surrounding whitespace leaves text in the
					// format below; the parsed DateTime has Kind Unspecified and holds that zone's
					// wall-clock time.
					str = str.Replace(" JST", string.Empty).Trim();
					string format = "ddd MMM dd HH:mm:ss yyyy";

					nowTime = DateTime.ParseExact(
						str,
						format,
						System.Globalization.DateTimeFormatInfo.InvariantInfo,
						System.Globalization.DateTimeStyles.None
					);				
				}
				catch(WebException errres)
				{
					// ProtocolError means the server answered with an error status, so Response is
					// available; for other failures, such as a timeout, only the message is
					// logged.
					if (errres.Status == WebExceptionStatus.ProtocolError) {
						HttpWebResponse response = (HttpWebResponse)errres.Response;
						Debug.Log ("errres.ResponseUri" + response.ResponseUri);
						Debug.Log (response.StatusCode + ":" + response.StatusDescription);
					} else {
						Debug.Log ("errres.ResponseUri" + errres.Message);
					}
				}
				return nowTime;
			}
		}

		//サーバー証明書の検査
		private static bool OnRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Accepts the certificate only when the platform's own checks reported no error.
			return sslPolicyErrors == SslPolicyErrors.None;
		}
	}
