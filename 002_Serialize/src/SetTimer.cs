/*
 * Keeps a registry of RealTimeTimer components added to this GameObject, addressed by name. Set
 * adds and configures a component with this flowchart. Start, stop, restart, delete and status
 * calls find the timer by name and pass the call on. A lookup scans the list and returns the first
 * timer whose name matches, and logs a message when none does. The debug flag is read by
 * RealTimeTimer to decide whether its per-frame log is printed.
 */
using UnityEngine;
using Fungus;
using System;
using System.Collections.Generic;

public class SetTimer : MonoBehaviour {

    public Flowchart flowchart;
    public bool debug;

    private List<RealTimeTimer> timerList = new List<RealTimeTimer>();

    public void Set(int hour, int minute, int second, string timerName)
    {

        // A new component is added on every call, even when the name already exists, and the older
        // one stays first in the list.
        RealTimeTimer timer = gameObject.AddComponent<RealTimeTimer>();

        TimeSpan timespan = new TimeSpan(hour, minute, second);

        timer.SetTimer(timespan, flowchart, timerName);
        timerList.Add(timer);
    }

	/// <summary>
	/// タイマー処理を開始します。 
	/// </summary>
	/// <param name="timerName">Timer name.</param>
    public void StartTimer(string timerName)
    {
        RealTimeTimer timer = GetTimer(timerName);
        if (timer == null) { return; }
        timer.StartTimer();
    }

	/// <summary>
	/// タイマーを削除します。
	/// </summary>
	/// <param name="timerName">Timer name.</param>
	public void DeleteTimer(string timerName){
		
		RealTimeTimer timer = GetTimer (timerName);
		if (timer != null) {
			timer.DeleteTimer ();
			// The timer is removed from the list, but its component stays on the GameObject.
			timerList.Remove (timer);
		}

	}

	/// <summary>
	/// タイマーを停止
	/// </summary>
	/// <param name="timerName">Timer name.</param>
	public void StopTimer(string timerName){

		RealTimeTimer timer = GetTimer (timerName);
		if (timer != null) {
			timer.StopTimer ();
		}

	}

	/// <summary>
	/// 停止したタイマーを再開する
	/// </summary>
	/// <param name="timerName">Timer name.</param>
	public void RestartTimer(string timerName){

		RealTimeTimer timer = GetTimer (timerName);
		if (timer != null) {
			timer.RestartTimer ();
		}

	}

    //タイマーを取得する。
    private RealTimeTimer GetTimer(string timerName)
    {
        // The list is scanned from the start, so with duplicate names only the earliest timer is
        // ever found.
        foreach(var realTimer in timerList)
        {
            if (realTimer.m_timerName.Equals(timerName))
            {
                return realTimer;
            }
        }

        Debug.Log("タイマー「" + timerName + "」は存在しません。");
        return null;
    }

	/// <summary>
	/// タイマーの起動状況を返します。
	/// </summary>
	/// <returns><c>true</c> 起動まで秒数カウント中、<c>false</c>起動した状態。</returns>
	/// <param name="timerName">Timer name.</param>
	public bool isRunning(string timerName){
		
		RealTimeTimer timer = GetTimer (timerName);

		if (timer == null) {
			return false;
		}

		// False is also returned when no timer has that name.
		return timer.isRunning ();
	}
}
