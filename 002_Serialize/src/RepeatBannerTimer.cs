/*
 * Links named SetTimer timers to a banner object, and remembers each name's hours, minutes and
 * seconds so the timer can be set up again later. StartTimer stores the duration and registers the
 * timer. If a saved start time already exists, it resumes counting and hides the banner; otherwise
 * it shows the banner. RestartTimer registers the timer again with the stored duration, starts it
 * and hides the banner.
 */
using UnityEngine;
using System.Collections.Generic;

public class RepeatBannerTimer : MonoBehaviour {

    public SetTimer setTimer;

	private Dictionary<string,TimerInfo> repeatTimerList = new Dictionary<string,TimerInfo> ();

	private class TimerInfo
	{
		public int hour;
		public int minute;
		public int second;

		public TimerInfo(int hour, int minute, int second)
		{
			this.hour = hour;
			this.minute = minute;
			this.second = second;
		}
			
	}
		
	public void StartTimer(int hour, int minute, int second, string timerName, GameObject banner){

		if (setTimer == null) {
			Debug.Log ("RepeatBannerTimer: パラメータのSetTimerにSetTimer.csをアタッチしたオブジェクトを設定してください。");
			return;
		}
		   
		TimerInfo info = null;

		// A name seen before has its duration updated in place rather than getting a second entry.
		if (repeatTimerList.ContainsKey (timerName)) {
			info = repeatTimerList [timerName];
			info.hour = hour;
			info.minute = minute;
			info.second = second;
		} else {
			info = new TimerInfo(hour,minute,second);
			repeatTimerList.Add (timerName, info);
		}

		// Each Set call adds another RealTimeTimer component under this name, and SetTimer's
		// lookups return the earliest one added.
		setTimer.Set (hour, minute, second, timerName);

		// isRunning is true when a start time is saved, so a countdown left from an earlier
		// session resumes and the banner stays hidden.
		if (setTimer.isRunning (timerName)) {
			setTimer.StartTimer (timerName);
			banner.SetActive (false);
		} else {
			banner.SetActive (true);
		}
	}


	public void RestartTimer(string timerName, GameObject banner){

		if (setTimer == null) {
			Debug.Log ("RepeatBannerTimer: パラメータのSetTimerにSetTimer.csをアタッチしたオブジェクトを設定してください。");
			return;
		}

		if (!repeatTimerList.ContainsKey (timerName)) {
			Debug.Log ("指定したタイマー「" + timerName + "」が存在しません。");
			return;
		}

		TimerInfo info = repeatTimerList [timerName];

		if (info == null) {
			Debug.Log ("指定したタイマー「" + timerName + "」が存在しません。");
			return;
		}

		setTimer.Set (info.hour, info.minute, info.second, timerName);

		setTimer.StartTimer (timerName);

		banner.SetActive (false);
	}
}
