using System;
using System.Collections.Generic;
using System.Threading;
using Fungus;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimerTests : Scene
{
    readonly Flowchart flowchart;
    readonly SetTimer timers;
    readonly List<string> heard;

    public TimerTests()
    {
        flowchart = new GameObject("Flowchart").AddComponent<Flowchart>();
        // Only "t" has a handler, so heard counts end messages for that timer and nothing else.
        heard = Hear(flowchart, "t");
        timers = new GameObject("Timers").AddComponent<SetTimer>();
        timers.flowchart = flowchart;
    }

    [Fact]
    public void TimerSendsItsNameOnceWhenItEnds()
    {
        // A one-second timer ends by wall-clock time, not frame time. Three 0.1 s frames leave it
        // running, and only after the real 1.1 s sleep do the next frames report it.
        timers.Set(0, 0, 1, "t");
        timers.StartTimer("t");
        Frames(3);
        Assert.True(timers.isRunning("t"));
        Assert.Empty(heard);

        Thread.Sleep(1100);
        Frames(3);
        Assert.Single(heard);
        Assert.False(timers.isRunning("t"));
        // Ending clears the stored start, so GetString falls back to the empty default.
        Assert.Equal("", PlayerPrefs.GetString("t"));
    }

    [Fact]
    public void DeletedOrEndedTimerStartsAgain()
    {
        // A deleted timer can be set again under the same name, and a zero-length timer ends
        // within two frames.
        timers.Set(1, 0, 0, "t");
        timers.DeleteTimer("t");
        timers.Set(0, 0, 0, "t");
        timers.StartTimer("t");
        Frames(2);
        Assert.Single(heard);

        // Stopping an already ended timer and starting it again sends the message a second time.
        timers.StopTimer("t");
        timers.StartTimer("t");
        Frames(2);
        Assert.Equal(2, heard.Count);
    }

    [Fact]
    public void StoppedTimerResumesOnlyByRestartWithItsStartMovedByTheTimeStopped()
    {
        timers.Set(0, 25, 0, "t");
        timers.StartTimer("t");
        // Stopping stores a pause time beside the start, under the name with a _pausetime suffix.
        timers.StopTimer("t");
        Assert.NotEqual("", PlayerPrefs.GetString("t_pausetime"));
        // Started 30 minutes ago and stopped 10 minutes ago: 20 minutes of a 25-minute timer have passed.
        PlayerPrefs.SetString("t", DateTime.Now.AddMinutes(-30).ToString());
        PlayerPrefs.SetString("t_pausetime", DateTime.Now.AddMinutes(-10).ToString());

        // Resuming is RestartTimer's job, and StartTimer on the stopped timer sends nothing.
        timers.StartTimer("t");
        Frames(2);
        Assert.Empty(heard);

        timers.RestartTimer("t");
        Frames(2);
        Assert.Empty(heard);
        Assert.Equal("", PlayerPrefs.GetString("t_pausetime"));
        // Restart keeps the 20 minutes already counted (30 minus the 10 stopped). The start
        // becomes now minus 20 minutes, within two seconds either way, and the pause time is
        // cleared.
        var start = Convert.ToDateTime(PlayerPrefs.GetString("t"));
        Assert.InRange((DateTime.Now.AddMinutes(-20) - start).TotalSeconds, -2, 2);

        timers.DeleteTimer("t");
        Assert.False(timers.isRunning("t"));
        Assert.Equal("", PlayerPrefs.GetString("t"));
    }

    [Fact]
    public void UnknownTimerNameChangesNothing()
    {
        timers.Set(0, 0, 1, "t");
        // Each call on the unknown name logs the missing-timer message instead of creating it. "t"
        // was only set, never started, so it stays stopped.
        var log = Log(() => { timers.StartTimer("x"); timers.StopTimer("x"); timers.RestartTimer("x"); timers.DeleteTimer("x"); });
        Assert.Contains("タイマー「x」は存在しません。", log);
        Assert.False(timers.isRunning("x"));
        Assert.False(timers.isRunning("t"));
    }

    [Fact]
    public void RepeatBannerShowsWhileNoTimerRunsAndHidesWhileItRuns()
    {
        var repeat = new GameObject("Repeat").AddComponent<RepeatBannerTimer>();
        var banner = new GameObject("Banner");
        // Without setTimer assigned, both calls only log the attach message.
        Assert.Contains("SetTimerにSetTimer.csをアタッチ", Log(() => repeat.StartTimer(0, 0, 5, "t", banner)));
        Assert.Contains("SetTimerにSetTimer.csをアタッチ", Log(() => repeat.RestartTimer("t", banner)));
        repeat.setTimer = timers;

        // With no stored start for "t", StartTimer shows the banner and leaves the timer stopped.
        repeat.StartTimer(0, 0, 5, "t", banner);
        Assert.True(banner.activeSelf);
        Assert.False(timers.isRunning("t"));

        Assert.Contains("指定したタイマー「x」が存在しません。", Log(() => repeat.RestartTimer("x", banner)));
        // RestartTimer starts the timer and hides the banner, while an unknown name only logs.
        repeat.RestartTimer("t", banner);
        Assert.False(banner.activeSelf);
        Assert.True(timers.isRunning("t"));

        // The next run finds the started timer in PlayerPrefs, already past its 5 seconds.
        PlayerPrefs.SetString("t", DateTime.Now.AddSeconds(-10).ToString());
        banner.SetActive(true);
        // With a stored start 10 s old, StartTimer hides the banner again, and within two frames
        // the 5-second timer reports its end once.
        repeat.StartTimer(0, 0, 5, "t", banner);
        Assert.False(banner.activeSelf);
        Frames(2);
        Assert.Single(heard);
    }

    RecoveryTimer Recovery(int seconds, int max)
    {
        var text = new GameObject("Value").AddComponent<Text>();
        var recovery = text.gameObject.AddComponent<RecoveryTimer>();
        recovery.seconds = seconds;
        recovery.max = max;
        recovery.key = "stamina";
        recovery.textObject = text;
        // counting is switched on so that frames add points.
        recovery.counting = true;
        return recovery;
    }

    [Fact]
    public void RecoveryCounterAddsOnePerIntervalUpToMax()
    {
        var recovery = Recovery(1, 3);
        // With a 1 s interval, two 0.6 s frames make 1.2 s, which is one point. Twenty more frames
        // add 12 s, which would make 13 points, but max caps the value at 3.
        Frames(2, 0.6f);
        Assert.Equal(1, recovery.GetValue());
        Frames(20, 0.6f);
        Assert.Equal(3, recovery.GetValue());

        // SetValue and AddValue clamp to max as well: 2 plus 5 gives 3, and setting 9 gives 3.
        recovery.SetValue(1);
        recovery.AddValue(1);
        Assert.Equal(2, recovery.GetValue());
        recovery.AddValue(5);
        Assert.Equal(3, recovery.GetValue());
        recovery.SetValue(9);
        Assert.Equal(3, recovery.GetValue());
    }

    [Fact]
    public void RecoveryCounterCatchesUpForTheTimeAwayOnStartAndOnResume()
    {
        // A stored 2 and a last time 25 s ago, with a 10 s interval, give two whole intervals on
        // the first frame: 2 + 2 = 4.
        PlayerPrefs.SetInt("stamina", 2);
        PlayerPrefs.SetString("LASTTIME", DateTime.Now.AddSeconds(-25).ToString());
        var recovery = Recovery(10, 100);
        Host.Frame(0.1f);
        Assert.Equal(4, recovery.GetValue());

        // 8 of the 10 seconds counted, then 30 seconds away: three intervals, three points.
        Frames(8, 1f);
        // LASTTIME is written while paused, so the resume measures the 30 s gap from it.
        Host.Pause(true);
        PlayerPrefs.SetString("LASTTIME", DateTime.Now.AddSeconds(-30).ToString());
        Host.Pause(false);
        Assert.Equal(7, recovery.GetValue());
    }

    [Fact]
    public void FlowchartMessageRunsOnlyTheMatchingHandlers()
    {
        // A second handler on the same object, listening for "u", checks that sending "t" runs
        // only the "t" handler.
        var otherHeard = Hear(flowchart, "u");
        Utility.Utility.SendMessageToFlowchart(flowchart, "t");
        Assert.Single(heard);
        Assert.Empty(otherHeard);
    }
}
