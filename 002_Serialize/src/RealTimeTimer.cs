/*
 * Runs a named countdown that survives app restarts by keeping its start time as a string in
 * PlayerPrefs under the timer name, and a pause time under the name plus "_pausetime". SetTimer
 * must be called before StartTimer, because the name, span and flowchart are read from fields.
 * StartTimer reuses a saved start time or saves the current time, then a coroutine compares
 * elapsed time with the span every frame. When the span is passed, it sends the timer name as a
 * Fungus message and deletes both keys. StopTimer saves a pause time, and RestartTimer moves the
 * start time forward by the time spent paused.
 */
using UnityEngine;
using System.Collections;
using Fungus;
using System;

public class RealTimeTimer : MonoBehaviour
{
	/// <summary>
	/// SetTimer finds timers by this name, so it must stay readable from outside even though it is
	/// hidden in the Inspector.
	/// </summary>
	[HideInInspector]
	public string m_timerName;
	private DateTime m_startTime;
	private TimeSpan m_timespan;
	private Flowchart m_flowchart;
	private Coroutine thread = null;

	private const string PAUSETIME = "_pausetime";
	private const string LOG_PREFIX = "[RealTimeTimer]";

	private DateTime StartTime{
		get{return m_startTime;}
	}

	/// <summary>
	/// タイマーを設定する。
	/// </summary>
	public void SetTimer(TimeSpan timespan, Flowchart flowchart, string timerName){
		
		m_timespan = timespan;
		m_flowchart = flowchart;
		m_timerName = timerName;		

	}

	//	開始した日時をセット
	public void StartTimer(){

		//すでに起動していたらアプリ起動日時を取得する
		string restoredTimerString = PlayerPrefs.GetString (m_timerName, string.Empty);

		string pausedTimerString = PlayerPrefs.GetString(m_timerName + PAUSETIME, string.Empty);

		// A saved pause time means the timer was stopped partway, so StartTimer starts nothing and
		// only RestartTimer resumes it.
		if (pausedTimerString != null && !pausedTimerString.Equals (string.Empty) && pausedTimerString.Length != 0) {
			//途中で停止していたら何もしない
			return;
		}

		if (restoredTimerString != null && !restoredTimerString.Equals (string.Empty) && restoredTimerString.Length != 0) {
			
			try{
				// The string was written by DateTime.ToString, and Convert.ToDateTime parses it
				// with the current culture; if parsing fails, no coroutine is started.
				m_startTime = Convert.ToDateTime(restoredTimerString);
			}catch (Exception e) {
				
				Debug.Log (LOG_PREFIX + "[" + m_timerName + "]タイマー時間の取得に失敗しました。" + e.Message);
				return;
			}

		} else {
						
			// On a first start the current time is saved, so a later launch resumes from the same
			// moment instead of restarting the count.
			m_startTime = DateTime.Now;
			//日時をアプリデータに保存
			PlayerPrefs.SetString(m_timerName, m_startTime.ToString());
		}

		thread = StartCoroutine (Run (m_startTime, m_timespan, m_flowchart, m_timerName));

	}

	//スレッドを回してタイマー
	IEnumerator Run(DateTime startTime, TimeSpan timespan, Flowchart flowchart, string name){


		while (true) {
			DateTime now = DateTime.Now;

			//取得した時間やタイマー開始時間を表示してます
			TimerLog("TimerName:" + m_timerName + " time:" + (now - startTime).ToString());

			//時間が経過したら停止
			if (now - startTime > timespan) 
			{
				//完了メッセージをFungusに送る
				Utility.Utility.SendMessageToFlowchart (flowchart, name);

				//アプリデータの削除
				PlayerPrefs.DeleteKey (m_timerName);
				// Clearing both keys lets a later StartTimer under this name begin a fresh count.
				PlayerPrefs.DeleteKey (m_timerName + PAUSETIME);

				// タイマーのスレッドを止める
				break;
			}

			// Yielding null repeats the check once per frame.
			yield return null;
		}

	}

	/// <summary>
	/// タイマーの削除を行います。
	/// </summary>
	public void DeleteTimer(){

		if (thread != null) {
			StopCoroutine (thread);
			thread = null;
		}
			
		//アプリデータの削除
		PlayerPrefs.DeleteKey (m_timerName);
		PlayerPrefs.DeleteKey (m_timerName + PAUSETIME);
	}


	/// <summary>
	/// 最後に止めたタイマーを再開する。
	/// </summary>
	public void RestartTimer(){

		string pausedTimerString = PlayerPrefs.GetString(m_timerName + PAUSETIME);

		string restoredTimerString = PlayerPrefs.GetString(m_timerName);

		if (pausedTimerString == null || pausedTimerString.Equals (string.Empty) || pausedTimerString.Length == 0
			|| restoredTimerString == null || restoredTimerString.Equals (string.Empty) || restoredTimerString.Length == 0
			) {
			return ;

		}

		//停止していたかどうかの日付を削除
		PlayerPrefs.DeleteKey (m_timerName + PAUSETIME);

		// Unlike StartTimer, there is no try block here, so a stored string that cannot be parsed
		// throws.
		DateTime timerTime = Convert.ToDateTime (restoredTimerString);
		DateTime pausedTime = Convert.ToDateTime (pausedTimerString);

		// Example: started at 10:00, stopped at 10:05, restarted at 10:20, so pauseSpan is 15
		// minutes and the start becomes 10:15, leaving 5 minutes counted as elapsed.
		TimeSpan pauseSpan = DateTime.Now - pausedTime;

		m_startTime = timerTime.Add (pauseSpan);

		//日時をアプリデータに保存
		PlayerPrefs.SetString(m_timerName, m_startTime.ToString());
		thread = StartCoroutine (Run (m_startTime, m_timespan, m_flowchart, m_timerName));
	}



	/// <summary>
	/// タイマーを停止する。
	/// </summary>
	public void StopTimer(){

		// An ended timer has no start key left and is not stopped.
		if (thread != null && isRunning ()) {
			// A pause time is saved only while a coroutine handle is held and the start key still
			// exists.
			PlayerPrefs.SetString (m_timerName + PAUSETIME, DateTime.Now.ToString ());

			StopCoroutine (thread);
			thread = null;
		}
	}

	/// <summary>
	/// タイマーの起動状況を返します。
	/// </summary>
	/// <returns><c>true</c>起動まで秒数カウント中、<c>false</c>起動した状態。</returns>
	public bool isRunning(){

		//すでに起動していたらアプリ起動日時を取得する
		string restoredTimerString = PlayerPrefs.GetString (m_timerName);

		// A timer counts as running whenever its start key is present in PlayerPrefs, whether or
		// not its coroutine is active.
		if (restoredTimerString == null || restoredTimerString.Equals (string.Empty) || restoredTimerString.Length == 0) {
			return false;
		}

		return true;
	}

	private void TimerLog(string log){

		//パラメータの設定に応じたログの表示
		SetTimer set = UnityEngine.Object.FindObjectOfType<SetTimer>();

		// Whether the per-frame log line is printed depends on the debug flag of a SetTimer found
		// in the scene.
		if (set.debug) {
			Debug.Log (log);
		}

	}

}
