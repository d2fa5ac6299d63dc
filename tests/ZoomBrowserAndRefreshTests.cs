/*
 * These tests cover the zoom view, the ping post form, the browser actions and auto refresh, all
 * driven through the App harness started before each test. OpenZoom refreshes, selects a row by
 * its text prefix, presses Return and returns the Zoom form that App.Open finds. Browser launches
 * and LED changes are checked through recorded output: a file named by an environment variable,
 * and App.Out. ExitTests runs a separate main form in its own application domain, because exiting
 * ends that form's message loop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ceTwit_sp;
using OpenNETCF.WindowsCE;
using Xunit;

public class ZoomBrowserAndRefreshTests
{
    static ceTwit Main => App.Main;

    public ZoomBrowserAndRefreshTests() => App.Start();

    /// <summary>
    /// The row text must still exist after the refresh, or the selection cannot be made.
    /// </summary>
    static Zoom OpenZoom(string row)
    {
        App.Refresh();
        App.Select(row);
        App.Key(Main, Keys.Return);
        return App.Open<Zoom>();
    }

    [Fact]
    public void ZoomShowsTheSelectedRowAndMovesWithUpAndDown()
    {
        // The list index predicts which row Down shows next in the zoom view.
        int index = App.Select("bob: Meet at six?");
        Zoom zoom = OpenZoom("bob: Meet at six?");
        Func<string> name = () => App.Run(() => App.Field<Label>(zoom, "screenNameText").Text);
        Assert.Equal("bob", name());
        Assert.StartsWith(" Meet at six?", App.Run(() => zoom.tweet.Text));
        Assert.NotNull(App.Run(() => zoom.pictureBox1.Image));
        App.Key(zoom, Keys.Right); // must not hand the arrows to the scroll bar
        // Down shows the next list row, and the scroll bar value follows the list index.
        App.Key(zoom, Keys.Down);
        Assert.Equal(App.Items()[index + 1].Split(':')[0], name());
        Assert.Equal(index + 1, App.Run(() => App.Field<VScrollBar>(zoom, "vScrollBar1").Value));
        App.Key(zoom, Keys.Up);
        Assert.Equal("bob", name());
        // Return disposes the zoom view and must release threadLock.
        App.Key(zoom, Keys.Return);
        Assert.True(App.Run(() => zoom.IsDisposed));
        Assert.False(ceTwit.threadLock);
    }

    [Fact]
    public void ZoomShowsTheTwitpicThumbnail()
    {
        // The uploaded 40x30 picture is posted with this text, and the status carries its link.
        App.UploadPicture("thumb.png", 40, 30, "thumb check");

        Zoom zoom = OpenZoom("alice: thumb check http://twitpic.com/");
        // This handler loads the thumbnail, whose size must match the upload.
        App.Click(zoom, "menuItem3_Click");
        Image thumb = App.Run(() => App.Field<PictureBox>(zoom, "twitPicBox1").Image);
        Assert.Equal(new Size(40, 30), thumb.Size);
        App.Click(zoom, "menuItem1_Click");
    }

    [Fact]
    public void ZoomShowsTheRepliedToStatusOverHttpsFromTheRepliesView()
    {
        App.Refresh();
        App.Click(Main, "menuItem14_Click");
        App.Select("bob: @alice how is it?");
        App.Key(Main, Keys.Return);
        Zoom zoom = App.Open<Zoom>();
        // This loads the status the reply answers, fetched by id over https as the signed-in user.
        App.Click(zoom, "menuItem4_Click_1");
        Assert.Equal("alice: Trying out a new phone client, très bien", App.Run(() => App.Field<Label>(zoom, "replyStatus").Text));
        Assert.Contains("GET https://twitter.com/statuses/show/2.xml user=alice", App.ServiceLog());
        App.Click(zoom, "menuItem1_Click");
        // The main list goes back to the merged view.
        App.Click(Main, "menuItem12_Click");
    }

    [Fact]
    public void PingFmPostReachesTheServiceWithTheSavedKey()
    {
        App.Click(Main, "menuItem13_Click");
        pingfm form = App.Open<pingfm>();
        App.Run(() => form.statusText.Text = "pinging along");
        // With a bad key the form stays open, shows an error and keeps the typed text.
        ceTwit.PingFMkey = "not-a-key";
        App.Click(form, "menuItem1_Click");
        Assert.Equal("Error updating ping.fm", App.Run(() => form.statusLabel.Text));
        Assert.Equal("pinging along", App.Run(() => form.statusText.Text));
        // With a valid key the form closes, releases threadLock and posts the saved user key with
        // the body.
        ceTwit.PingFMkey = "alice-ping-key";
        App.Click(form, "menuItem1_Click");
        Assert.True(App.Run(() => form.IsDisposed));
        Assert.False(ceTwit.threadLock);
        Assert.Contains("POST https://api.ping.fm/v1/user.post api_key=YOUR_PINGFM_API_KEY user_app_key=alice-ping-key post_method=default body=pinging along", App.ServiceLog());
    }

    [Fact]
    public void BrowserOpensLinksProfilesAndTheAboutPage()
    {
        // Browser launches are appended to this file. Deleting it first leaves only this test's
        // lines.
        string log = Environment.GetEnvironmentVariable("BROWSER_LOG");
        File.Delete(log);
        App.Refresh();
        App.Select("bob: @alice how is it?");
        // Four handlers each open one address, and their launches can finish in any order. The log
        // is therefore sorted ordinally before comparing. The third address wraps the link,
        // percent-encoded.
        App.Click(Main, "menuItem10_Click");
        App.Click(Main, "menuItem23_Click");
        App.Click(Main, "menuItem9_Click");
        App.Click(Main, "menuItem27_Click");
        App.WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 4);
        Assert.Equal(new[]
        {
            "open http://example.com/notes",
            "open http://www.appvendor.example/about.php?ver=" + ceTwit.version,
            "open http://www.skweezer.com/s.aspx?q=http%3a%2f%2fexample.com%2fnotes",
            "open http://www.twitter.com/bob",
        }, File.ReadAllLines(log).OrderBy(l => l, StringComparer.Ordinal).ToArray());
    }

    [Fact]
    public void AutoRefreshFetchesNewTweetsAndLightsTheLed()
    {
        // With vibrate on, new tweets switch the LED.
        ceTwit.vibrate = true;
        LargeIntervalTimer timer = App.Field<LargeIntervalTimer>(Main, "lit");
        try
        {
            // Auto refresh starts with a three-minute interval.
            App.Click(Main, "menuItem17_Click");
            Assert.True(timer.Enabled);
            Assert.Equal(TimeSpan.FromMinutes(3), timer.Interval);
            App.Service("carol", "http://twitter.com/statuses/update.xml", "status=%40alice+while+you+wait");
            // Clearing the output ensures the LED lines come from this refresh.
            App.Out.GetStringBuilder().Clear();
            bool offTheUiThread = false;
            // Any change to the table made off the UI thread sets the flag.
            ceTwit.dt.RowChanged += (s, e) => offTheUiThread |= Main.InvokeRequired;
            // The timer fires now and then every 30 seconds, so the test need not wait three
            // minutes.
            timer.FirstEventTime = DateTime.Now;
            timer.Interval = TimeSpan.FromSeconds(30);
            timer.Enabled = true;
            App.WaitFor(() => App.Items().Any(t => t.StartsWith("carol: @alice while you wait")));
            Assert.False(offTheUiThread);
            // The LED must be switched on and then off again.
            App.WaitFor(() => App.Out.ToString().Contains("LED 1: On\n") && App.Out.ToString().Contains("LED 1: Off\n"), 5);
        }
        finally
        {
            // The same handler turns auto refresh off even when an assertion failed.
            App.Click(Main, "menuItem17_Click");
            ceTwit.vibrate = false;
        }
        Assert.False(timer.Enabled);
    }
}

public class ExitTests
{
    // Exit ends the program's message loop, so it runs in an application domain of its own.
    public class Runner : MarshalByRefObject
    {
        /// <summary>
        /// This starts a main form on its own thread and waits for its Load event. It then runs the
        /// private exit handler on that thread through Invoke and reports whether the thread ended
        /// within 10000 ms.
        /// </summary>
        public bool StartAndExit()
        {
            ceTwit main = null;
            var ready = new System.Threading.ManualResetEvent(false);
            var ui = new System.Threading.Thread(() =>
            {
                main = new ceTwit();
                main.Load += delegate { ready.Set(); };
                Application.Run(main);
            });
            ui.Start();
            ready.WaitOne();
            main.Invoke((Action)(() => typeof(ceTwit).GetMethod("menuItem4_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty })));
            // Join returns false if the thread is still running after 10 seconds.
            return ui.Join(10000);
        }
    }

    [Fact]
    public void ExitEndsTheProgram()
    {
        App.Start();
        // The new domain copies this domain's setup, so the test assemblies resolve there.
        AppDomain domain = AppDomain.CreateDomain("exit", null, AppDomain.CurrentDomain.SetupInformation);
        var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
        Assert.True(runner.StartAndExit());
        // The main form in this domain still has its rows, so the exit stayed inside the other
        // domain.
        Assert.NotEmpty(App.Items());
    }
}
