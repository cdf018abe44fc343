/*
 * Keeps a capped counter that goes up by one each configured interval, and keeps its current value
 * in the Text object, parsing it back on every read. On pause or destroy it saves the current time
 * under "LASTTIME" and the count under key. On start, or on return from a pause, it adds one for
 * each whole interval that passed while away, clamped to max. Update counts down only while
 * counting is true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RecoveryTimer : MonoBehaviour
{
    [Tooltip("回復間隔の設定：時間(h))")]
    public int hours;
    [Tooltip("回復間隔の設定：分(m))")] 
    public int minutes;
    [Tooltip("回復間隔の設定：秒(s))")] 
    public int seconds;
    [Tooltip("最大値")] public int max;
    [Tooltip("値を表示するテキストオブジェクト")] public Text textObject;
    [Tooltip("回復処理中であることを設定するフラグ")] public bool counting;
    [Tooltip("Saveする際のキー")] public string key;

    private int value;
    private double timeSpan;
    private bool pauseFlg = false;

    void Start()
    {
        // timeSpan holds the seconds left until the next increment.
        timeSpan = new TimeSpan(hours, minutes, seconds).TotalSeconds;
        // The saved count, 0 by default, is placed in the text so CalcDeltaTime can parse it back.
        textObject.text = PlayerPrefs.GetInt(key, 0).ToString();
        CalcDeltaTime();
    }

    private void CalcDeltaTime()
    {
        // "LASTTIME" is a fixed key, so every RecoveryTimer reads and writes the same saved time,
        // while each instance keeps its count under its own key.
        var lastTimeString = PlayerPrefs.GetString("LASTTIME", String.Empty);

        if (lastTimeString != String.Empty)
        {
            var lastTime = Convert.ToDateTime(lastTimeString);
            var elapsed = DateTime.Now - lastTime;
            // Example: with a 5-minute interval and 17 minutes away, Floor(1020 / 300) adds 3.
            var plus = (int) Math.Floor(elapsed.TotalSeconds / new TimeSpan(hours, minutes, seconds).TotalSeconds);
            value = Int32.Parse(textObject.text);
            if (value + plus >= max)
            {
                value = max;
            }
            else
            {
                value = value + plus;
            }
        }

        textObject.text = value.ToString();
    }

    void Update()
    {
        if (counting)
        {
            // The countdown uses the real seconds of each frame.
            timeSpan -= Time.deltaTime;

            if (timeSpan < 0)
            {
                value = Int32.Parse(textObject.text);
                // At max the value stays the same, but the interval is still reset below.
                if (value < max)
                {
                    value++;
                    textObject.text = value.ToString();
                }

                // Any time past zero is dropped, and the next increment waits a full interval.
                timeSpan = new TimeSpan(hours, minutes, seconds).TotalSeconds;
            }
        }
    }

    
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            //一時停止するときは、オブジェクトの値を保存して、フラグを立てる
            saveValues();
            // The flag makes sure the recalculation on resume happens only after a pause that
            // saved values.
            pauseFlg = true;

        }
        else
        {
            //一時停止から戻ってきた時
            if (pauseFlg)
            {
                //保存しておいた時間とオブジェクトの値、現在時刻から時間を再計算する。
                CalcDeltaTime();
                pauseFlg = false;
            }
        }
    }

    void OnDestroy()
    {
        saveValues();
    }

    private void saveValues()
    {
        PlayerPrefs.SetString("LASTTIME", DateTime.Now.ToString());
        // The count is saved by parsing the displayed text, so the text has to hold an integer.
        PlayerPrefs.SetInt(key, Int32.Parse(textObject.text));
    }

    /// <summary>
    /// 値を加算します。
    /// </summary>
    public void AddValue(int value)
    {
        var nowValue = Int32.Parse(textObject.text);
        // AddValue clamps only at max; a negative argument can take the value below zero.
        if (nowValue + value < max)
        {
            textObject.text = (nowValue + value).ToString();
        }
        else
        {
            textObject.text = max.ToString();
        }
    }

    /// <summary>
    /// 値を設定します。
    /// </summary>
    public void SetValue(int value)
    {
        // SetValue clamps to max in the same way and leaves values below max unchanged.
        if (value < max)
        {
            textObject.text = value.ToString();
        }
        else
        {
            textObject.text = max.ToString();
        }
    }

    /// <summary>
    /// 値を返します。
    /// </summary>
    public int GetValue()
    {
        Debug.Log("GetValue called. Return Val:" + textObject.text);
        return Int32.Parse(textObject.text);
    }

    /// <summary>
    /// 回復処理中(カウントアップ処理中)の設定。
    /// </summary>
    public void SetCounting(bool flg)
    {
        counting = flg;
    }
}
