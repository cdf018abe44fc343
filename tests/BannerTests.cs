/*
 * Tests that the sale banner is shown only when the time fetched from a local time server falls
 * inside a configured sale term or weekday window. Each test sets the server clock, fills the
 * BannerTimer's settings from JSON and calls SetBannerVisible, whose result must agree with the
 * banner's active state. Bad settings must log a message and give false, and an unreachable
 * network or a closed or silent time server must keep the banner hidden.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class BannerTests : Scene
{
    /// <summary>
    /// Static, so one server serves every test; the constructor resets both its clock and the time
    /// source's URL because tests change them.
    /// </summary>
    static readonly TimeServer server = new TimeServer();
    readonly BannerTimer sale;

    public BannerTests()
    {
        DateTimeNist.Url = server.Url;
        // Monday 14 December 2026, 10:00 in Japan.
        server.Clock = () => new DateTimeOffset(2026, 12, 14, 10, 0, 0, TimeSpan.FromHours(9));
        sale = new GameObject("Sale").AddComponent<BannerTimer>();
        sale.banner = new GameObject("Banner");
    }

    /// <summary>
    /// Builds one saleDateTerms entry: doubled braces and doubled quotes in the interpolated
    /// verbatim string become literal JSON braces and quotes, and the times default to a 09:00 to
    /// 18:00 window.
    /// </summary>
    static string Term(string start, string end, string from = "09:00", string to = "18:00") =>
        $@"{{""saleDateTerms"":[{{""startDateTime"":{{""date"":""{start}"",""time"":""{from}""}},""endDateTime"":{{""date"":""{end}"",""time"":""{to}""}}}}]}}";

    /// <summary>
    /// The days argument is pasted inside the dayOfWeek object, so an empty string gives an object
    /// with no weekday flagged.
    /// </summary>
    static string Weekday(string days, string from, string to) =>
        $@"{{""saleDayOfWeek"":[{{""dayOfWeek"":{{{days}}},""startTime"":""{from}"",""endTime"":""{to}""}}]}}";

    /// <summary>
    /// FromJsonOverwrite changes only the fields named in the JSON, so each call replaces the
    /// previous step's settings while the banner reference stays.
    /// </summary>
    bool Visible(string json)
    {
        JsonUtility.FromJsonOverwrite(json, sale);
        var shown = sale.SetBannerVisible();
        Assert.Equal(shown, sale.banner.activeSelf);
        return shown;
    }

    [Fact]
    public void BannerShowsWhileNetworkTimeIsInsideASaleTerm()
    {
        // The clock's 10:00 lies inside the default window of a one-day term on that same day,
        // while the second term only starts the next day.
        Assert.True(Visible(Term("2026/12/14", "2026/12/14")));
        Assert.False(Visible(Term("2026/12/15", "2026/12/20")));
    }

    [Fact]
    public void DayOnlyTermsAreOfThisMonthAndWeekdayWindowsOfToday()
    {
        // Year and month come from the machine's clock, so a day-only term read as a day of the
        // current month covers day 15 at 12:00 when it spans days 10 to 20 but not 16 to 20.
        server.Clock = () => new DateTimeOffset(DateTime.Now.Year, DateTime.Now.Month, 15, 12, 0, 0, TimeSpan.FromHours(9));
        Assert.True(Visible(Term("10", "20")));
        Assert.False(Visible(Term("16", "20")));

        server.Clock = () => new DateTimeOffset(2026, 12, 14, 10, 0, 0, TimeSpan.FromHours(9));
        // The clock is a Monday at 10:00: inside a Monday 09:00 to 11:00 window, before an 11:00
        // to 12:00 window, and on the wrong day for Tuesday.
        Assert.True(Visible(Weekday(@"""Monday"":true", "09:00", "11:00")));
        Assert.False(Visible(Weekday(@"""Monday"":true", "11:00", "12:00")));
        Assert.False(Visible(Weekday(@"""Tuesday"":true", "09:00", "11:00")));
    }

    [Theory]
    [InlineData("time", "セール期間の時刻をhh:mmの形式で指定してください。")]
    [InlineData("date", "セール期間の日付をyyyy/mm/dd形式または日付のみで指定してください。")]
    [InlineData("month", "セール期間の日付をyyyy/mm/dd形式または日付のみで指定してください。")]
    [InlineData("none", "セール期間・セール曜日に何も設定されていません。")]
    [InlineData("weekday", "セール曜日の曜日が設定されていません。")]
    [InlineData("banner", "InspectorのBannerに何も設定されていません。")]
    public void BadInputLogsAndGivesFalse(string bad, string expected)
    {
        // Each case breaks one rule: a one-digit hour, a day past the end of the month, a
        // one-digit month, no weekday flagged, or settings with nothing in them.
        var json = bad switch
        {
            "time" => Term("2026/12/14", "2026/12/14", "9:00"),
            "date" => Term("2026/02/30", "2026/12/14"),
            "month" => Term("2026/1/5", "2026/12/14"),
            "weekday" => Weekday("", "09:00", "11:00"),
            _ => "{}",
        };
        if (bad == "banner")
        {
            json = Term("2026/12/14", "2026/12/14");
            sale.banner = null;
        }
        JsonUtility.FromJsonOverwrite(json, sale);
        // Starts true so the final assertion shows that SetBannerVisible itself returned false.
        var shown = true;
        Assert.Contains(expected, Log(() => shown = sale.SetBannerVisible()));
        Assert.False(shown);
    }

    [Fact]
    public void NoNetworkOrNoTimeServerKeepsTheBannerHidden()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        Assert.False(Visible(Term("2026/12/14", "2026/12/14")));

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Port 0 lets the system pick a free port, and stopping the listener leaves nothing there,
        // so the request is refused and Now gives DateTime.MinValue.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        DateTimeNist.Url = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/cgi-bin/time";
        closed.Stop();
        Assert.Equal(DateTime.MinValue, DateTimeNist.Now);
        Assert.False(Visible(Term("2026/12/14", "2026/12/14")));

        // A time server that takes the request and never answers holds the game only for a few seconds.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        DateTimeNist.Url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/cgi-bin/time";
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Assert.Equal(DateTime.MinValue, DateTimeNist.Now);
        Assert.InRange(clock.Elapsed.TotalSeconds, 0, 10);
        silent.Stop();
    }
}
