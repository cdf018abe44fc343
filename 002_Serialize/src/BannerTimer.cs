/*
 * Decides whether to show a banner from sale rules set in the Inspector: date terms, each given
 * either as full yyyy/mm/dd dates or as a day of the month reused every month, and weekly rules
 * that flag days of the week with a start and end time on that day. SetBannerVisible drives the
 * flow. It hides the banner, requires a network connection, validates every rule through
 * CheckInputVal and the format helpers, and only then calls CheckSaleTime. CheckSaleTime takes the
 * current time from DateTimeNist.Now rather than the device clock. Date terms are tested before
 * weekly rules, and the first match wins.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

/// <summary>
/// 期間や曜日を指定してセールをします
/// </summary>
public class BannerTimer : MonoBehaviour {

	/// <summary>
	/// The object SetBannerVisible switches on or off; when it is null, CheckInputVal fails and
	/// nothing is shown.
	/// </summary>
	public GameObject banner;

	/// <summary>
	/// date holds either yyyy/mm/dd or a one- or two-digit day of the month, and time holds hh:mm;
	/// CheckInputVal checks both forms before CheckSaleTime parses them.
	/// </summary>
	[System.SerializableAttribute]
	public class SaleDateTime
	{
		public string date;
		public string time;
	}

	/// <summary>
	/// Both ends of one term must use the same date form; CheckInputVal enforces this by testing
	/// whether each date is at most two characters long.
	/// </summary>
	[System.SerializableAttribute]
	public class Term
	{
		public SaleDateTime startDateTime;
		public SaleDateTime endDateTime;
	}

	/// <summary>
	/// One flag per weekday; ConvertToDayOfWeek turns the set flags into a list in Monday-to-Sunday
	/// order.
	/// </summary>
	[System.SerializableAttribute]
	private class ValidDayOfWeek
	{
		public bool Monday;
		public bool Tuesday;
		public bool Wednesday;
		public bool Thursday;
		public bool Friday;
		public bool Saturday;
		public bool Sunday;
	}

	/// <summary>
	/// On each flagged day the rule covers startTime to endTime of that same day, so a start later
	/// than the end never matches.
	/// </summary>
	[System.SerializableAttribute]
	private class SaleDayOfWeek
	{
		public ValidDayOfWeek dayOfWeek;
		public string startTime;
		public string endTime;
	}

	/// <summary>
	/// Checked before saleDayOfWeek; either array may be empty, but CheckInputVal rejects the case
	/// where both are.
	/// </summary>
	[SerializeField]
	public	Term[] saleDateTerms;
	[SerializeField]	
	private SaleDayOfWeek[] saleDayOfWeek;

	private const string LOG_PREFIX = "[BannerTImer]";

	/// <summary>
	/// バナーの表示
	/// </summary>
	public bool SetBannerVisible(){
		// A set banner is hidden before any check, so every false return leaves it hidden.
		if (banner != null) banner.SetActive (false);

		//ネットワーク接続がない場合、セール非対応とする
		if (!Utility.Utility.hasNetworkConnection ()) {
			Debug.Log (LOG_PREFIX + "ネットワーク接続がありません。");
			return false;
		}

		//入力値のチェック
		if (!CheckInputVal ()) {
			// CheckInputVal has already logged which element failed.
			return false;
		}

		//セール対象時刻であるかどうか
		if (!CheckSaleTime ()) {
			Debug.Log (LOG_PREFIX + "現在の時刻はセール対象ではありません。");
			return false;
		}

		// Reached only when the banner is set, every rule is well formed and the current time
		// falls inside at least one rule.
		banner.SetActive (true);
		return true;
	}

	/// <summary>
	/// 入力値の形式チェックを行います
	/// </summary>
	/// <returns>入力形式が正しい場合、trueを返す</returns>
	private bool CheckInputVal(){

		//バナーが空の場合
		if (banner == null) {
			Debug.Log(LOG_PREFIX + "InspectorのBannerに何も設定されていません。");
			return false;
		}

		//セール期間・セール曜日が0個の場合
		if ((saleDateTerms.Length == 0) && (saleDayOfWeek.Length == 0)) {
			Debug.Log (LOG_PREFIX + "セール期間・セール曜日に何も設定されていません。");
			return false;
		}

		//フォーマットをチェック
		if (saleDateTerms.Length > 0) {
			// idx only numbers the element in the log message, matching the Element index shown in
			// the Inspector.
			int idx = 0;
			foreach (var term in saleDateTerms) {
				// The last test requires both ends to share a form: a full start date with a
				// day-only end such as "15" gives false != true, so the term is rejected.
				if (!CheckDateFormat (term.startDateTime.date) || !CheckDateFormat (term.endDateTime.date)
					|| (term.startDateTime.date.Length <= 2) != (term.endDateTime.date.Length <= 2)) {
					Debug.Log (LOG_PREFIX+"[Sale Date Terms][Element " + idx + "]セール期間の日付をyyyy/mm/dd形式または日付のみで指定してください。");
					return false;
				} 
				if (!CheckTimeFormat (term.startDateTime.time) || !CheckTimeFormat (term.endDateTime.time)) {
					Debug.Log (LOG_PREFIX+"[Sale Date Terms][Element " + idx + "]セール期間の時刻をhh:mmの形式で指定してください。");
					return false;
				}
				idx++;
			}
		}

		if (saleDayOfWeek.Length > 0) {
			int idx = 0;
			foreach (var sd in saleDayOfWeek) {
				// A weekly rule with no day flagged could never match, so it is rejected as bad
				// input.
				if (ConvertToDayOfWeek (sd).Count == 0) {
					Debug.Log (LOG_PREFIX+"[Sale Day of Week][Element " + idx + "]セール曜日の曜日が設定されていません。");
					return false;
				}
				if (!CheckTimeFormat (sd.startTime) || !CheckTimeFormat (sd.endTime)) {
					Debug.Log (LOG_PREFIX+"[Sale Day of Week][Element " + idx + "]セール曜日の時刻をhh:mmの形式で指定してください。");
					return false;
				}
				idx++;
			}
		}
		return true;
	}

	/// <summary>
	/// 日付のフォーマットをチェックします
	/// </summary>
	/// <returns>フォーマットが正しければtrue、誤っていればfalse</returns>
	/// <param name="str">String.</param>
	private bool CheckDateFormat(string str){
		bool result = false;

		//年月日の場合
		if (Regex.IsMatch (str, @"^\d\d\d\d/\d\d/\d\d$")) {

			// The regex guarantees three all-digit parts, so these parses cannot fail.
			string[] ymdStrArray = str.Split ('/');
			int year = int.Parse (ymdStrArray [0]);
			int month = int.Parse (ymdStrArray [1]);
			int day = int.Parse (ymdStrArray [2]);

			//指定の年月の日数の範囲内にあるかチェック
			if (0 < month && month <= 12 && 0 < day && day <= DateTime.DaysInMonth (year, month)) {
				result = true;
			}
		}
		//日のみ指定の場合
		else if (Regex.IsMatch (str, @"^\d\d$") || Regex.IsMatch (str, @"^\d$")) {
			// Any day from 1 to 31 is accepted here because CheckSaleTime later clamps it to the
			// length of the current month; "0" and "00" fail.
			int day = int.Parse (str);
			if (0 < day && day <= 31) {
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// 時刻のフォーマットをチェックします
	/// </summary>
	/// <returns>フォーマットが正しければtrue、誤っていればfalse</returns>
	/// <param name="str">String.</param>
	private bool CheckTimeFormat(string str){
		bool result = false;
		// Exactly two digits on each side are required: "9:30" is rejected and "09:30" passes.
		if (Regex.IsMatch (str, @"^\d\d:\d\d$")) {

			string[] hmStrArray = str.Split (':');
			int hour = int.Parse (hmStrArray [0]);
			int minuth = int.Parse (hmStrArray [1]);

			//時間・分の範囲内にあるかチェック
			if ((0 <= hour && hour <= 23) && (0 <= minuth && minuth <= 59)) {
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns true when the fetched time lies inside any date term or any weekly rule, with both
	/// ends inclusive, and false when nothing matches or the time could not be fetched.
	/// </summary>
	private bool CheckSaleTime(){

		// This blocks on a web request and yields DateTime.MinValue after a web failure.
		System.DateTime now = DateTimeNist.Now;

		if (now != DateTime.MinValue) {

			//セール期間をチェック
			foreach(var term in saleDateTerms){
				DateTime start = new DateTime ();
				DateTime end = new DateTime ();

				//日にちのみ指定されている場合
				if ((term.startDateTime.date.Length <= 2) && (term.endDateTime.date.Length <= 2)) {
					// The year and month come from the network time, as now does.
					int days = DateTime.DaysInMonth (now.Year, now.Month);							//月の日数を取得
					string startDate = term.startDateTime.date;
					string endDate = term.endDateTime.date;

					//指定日が範囲外の場合、30~31に補正する
					if (int.Parse (startDate) > days) {
						// Example: in a 30-day month a day of 31 becomes "30", so a term ending on
						// day 31 still ends on the month's last day.
						startDate = days+"";
					}
					if (int.Parse (endDate) > days) {
						endDate = days+"";
					}

					//年月日の文字列を作成してチェックをする
					start = DateTime.Parse (now.Year+"/"+now.Month+"/"+startDate+" "+term.startDateTime.time);
					end = DateTime.Parse (now.Year+"/"+now.Month+"/"+endDate+" "+term.endDateTime.time);
				}
				else {
					// Full dates are used as written, so such a term covers one fixed span only.
					start = DateTime.Parse (term.startDateTime.date + " " + term.startDateTime.time);
					end = DateTime.Parse (term.endDateTime.date + " " + term.endDateTime.time);
				}

				//セール対象範囲にあるか
				if ((now.CompareTo (start) >= 0) && (now.CompareTo (end) <= 0)) {
					return true;
				}
			}

			//セール曜日をチェック
			foreach(var sd in saleDayOfWeek){
				//セール対象曜日のリストを作成
				List<DayOfWeek> saleDays = ConvertToDayOfWeek(sd);
				foreach (var day in saleDays) {
					//曜日が一致するかどうか
					if (day == now.DayOfWeek) {
						// Both bounds are placed on today's date; the appended ":00" sets the
						// seconds, so the range runs from startTime:00 to endTime:00.
						DateTime start = DateTime.Parse (now.Year+"/"+now.Month+"/"+now.Day+" "+sd.startTime + ":00");
						DateTime end = DateTime.Parse (now.Year+"/"+now.Month+"/"+now.Day+" "+sd.endTime+":00");
					
						//セール対象範囲にあるか
						if ((now.CompareTo (start) >= 0) && (now.CompareTo (end) <= 0)) {
							return true;
						}
					}					
				}
			}
		}
		// Reached when the time fetch failed or no rule matched.
		return false;
	}

	/// <summary>
	/// SaleDayOfWeekのデータを、System.DayOflistに変換します
	/// </summary>
	private List<DayOfWeek> ConvertToDayOfWeek(SaleDayOfWeek sd){
		// The list is empty when no flag is set, which CheckInputVal treats as an error.
		List<DayOfWeek> list = new List<DayOfWeek> ();

		if (sd.dayOfWeek.Monday) {
			list.Add (DayOfWeek.Monday);
		}
		if (sd.dayOfWeek.Tuesday) {
			list.Add (DayOfWeek.Tuesday);
		}
		if (sd.dayOfWeek.Wednesday) {
			list.Add (DayOfWeek.Wednesday);
		}
		if (sd.dayOfWeek.Thursday) {
			list.Add (DayOfWeek.Thursday);
		}
		if (sd.dayOfWeek.Friday) {
			list.Add (DayOfWeek.Friday);
		}
		if (sd.dayOfWeek.Saturday) {
			list.Add (DayOfWeek.Saturday);
		}
		if (sd.dayOfWeek.Sunday) {
			list.Add (DayOfWeek.Sunday);
		}
		return list;
	}
}
