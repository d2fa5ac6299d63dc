/*
 * These tests drive the main timeline window through the shared App harness. Tests call menu
 * handlers by name, send keys, and read list rows, the window title and the service log.
 * App.Service posts statuses as other accounts, and App.ServiceLog records each request as method,
 * URL and user. Static settings such as the password, cache folder and default proxy are changed
 * inside try/finally, so later tests see the restored values.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using ceTwit_sp;
using Xunit;

public class TimelineTests
{
    static ceTwit Main => App.Main;

    /// <summary>
    /// xUnit creates a new class instance for each test, so App.Start runs before every test.
    /// </summary>
    public TimelineTests() => App.Start();

    [Fact]
    public void StartWithoutAccountAsksForOne()
    {
        Assert.Equal(new[] { "Please configure an account" }, App.FirstItems);
        // The title carries the load time as a one- or two-digit hour and two-digit minutes, for
        // example ceTwit@9:05.
        Assert.Matches(@"^ceTwit@\d{1,2}:\d\d$", App.FirstTitle);
    }

    [Fact]
    public void StartWithAccountShowsMergedTimelineNewestFirstWithAvatars()
    {
        // Rows run newest first, so the reply sorts above the direct message.
        string[] items = App.StartItems;
        // Each row reads 'name: text (source) (age)'. Only the prefix is fixed, because the age
        // part moves with the clock.
        Assert.StartsWith("dave: @alice lunch tomorrow? (web) (", items[0]);
        Assert.StartsWith("bob: Meet at six?", items[1]);
        // An older status shows its age in hours.
        Assert.Contains(items, t => t.StartsWith("carol: Morning run done") && t.EndsWith("(5hrs ago)"));
        Assert.DoesNotContain(items, t => t.StartsWith("Error"));
        // Avatars are saved under cacheDir\avatars, named by user and image file name.
        Assert.True(File.Exists(App.CacheDir + "\\avatars\\bob-avatar_normal.png"));
    }

    [Fact]
    public void RowsAreDrawnWithTheirColoursAvatarAndFavouriteFrame()
    {
        // The merged view holds a direct message, a reply and a favourite, so one list serves all
        // three drawing cases.
        App.Click(Main, "menuItem12_Click");
        string[] items = App.Items();
        int direct = Array.FindIndex(items, t => t.StartsWith("bob: Meet at six?"));
        int favourite = Array.FindIndex(items, t => t.StartsWith("carol: Favourite bakery"));
        int reply = Array.FindIndex(items, t => t.StartsWith("dave: @alice"));
        // With no selection, each row is drawn in its unselected colours.
        App.Run(() => Main.timeline2.SelectedIndex = -1);
        using (var bitmap = new Bitmap(200, 60))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            // This draws one row into the shared 200x60 bitmap through the private handler and
            // samples one pixel. Each call paints over the previous row, so a sample reads only
            // the row just drawn.
            Func<int, int, int, Color> draw = (index, x, y) =>
            {
                App.Call(Main, "itemList_DrawItem", null, new OpenNETCF.Windows.Forms.DrawItemEventArgs(g, new Rectangle(0, 0, 200, 60), index));
                return bitmap.GetPixel(x, y);
            };
            // Pixel (150,55) near the bottom right shows the row background, which is one colour
            // for direct messages and another for replies.
            Assert.Equal(Color.FromArgb(245, 210, 175).ToArgb(), draw(direct, 150, 55).ToArgb());
            Assert.Equal(Color.FromArgb(195, 255, 195).ToArgb(), draw(reply, 150, 55).ToArgb());
            // A favourite gets a yellow frame, seen at pixel (1,1), while its inside at (20,20)
            // stays white.
            Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), draw(favourite, 1, 1).ToArgb());
            Assert.Equal(Color.White.ToArgb(), draw(favourite, 20, 20).ToArgb());
        }
    }

    [Fact]
    public void RefreshPicksUpANewStatus()
    {
        // The body is form-encoded UTF-8, and the row asserted below must show it decoded.
        App.Service("bob", "http://twitter.com/statuses/update.xml", "status=fresh+from+bob%2c+Gr%c3%bc%c3%9fe");
        // Keeping the old log length lets the assertions see only the requests made by this
        // refresh.
        int seen = App.ServiceLog().Length;
        App.Refresh();
        Assert.StartsWith("bob: fresh from bob, Grüße (web) (", App.Items()[0]);
        string log = App.ServiceLog().Substring(seen);
        // The timeline is fetched over https with count=40 as the signed-in user.
        Assert.Contains("GET https://twitter.com/statuses/friends_timeline.xml?count=40 user=alice", log);
        // No request that carries a user may go over plain http.
        Assert.DoesNotMatch(@"http://\S+ user=", log);
        Assert.Matches(@"^ceTwit@\d", App.Run(() => Main.Text));
    }

    [Fact]
    public void TimelinesSwitchBetweenMergedRepliesAndDirect()
    {
        App.Refresh();
        // In the replies view, every row names the signed-in account and the menu item is checked.
        App.Click(Main, "menuItem14_Click");
        Assert.True(Main.menuItem14.Checked);
        string[] replies = App.Items();
        Assert.NotEmpty(replies);
        Assert.All(replies, t => Assert.Contains("@alice", t));
        App.Click(Main, "menuItem15_Click");
        // The direct view holds exactly one row, and its source shows as empty parentheses.
        Assert.StartsWith("bob: Meet at six? () (", Assert.Single(App.Items()));
        App.Click(Main, "menuItem12_Click");
        Assert.Contains(App.Items(), t => t.StartsWith("carol: Morning run"));
        // The merged view adds plain statuses, so it holds more rows than the replies view.
        Assert.True(App.Items().Length > replies.Length);
    }

    [Fact]
    public void LoadTwoHundredAsksForTwoHundred()
    {
        // This handler raises the requested count from 40 to 200.
        App.Click(Main, "menuItem18_Click");
        Assert.Contains("friends_timeline.xml?count=200 user=alice", App.ServiceLog());
        Assert.Contains(App.Items(), t => t.StartsWith("carol: Morning run"));
    }

    [Fact]
    public void ErrorsShowAnErrorRowAndMarkTheTitle()
    {
        // The process-wide proxy is saved so that finally can put it back for later tests.
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        try
        {
            // A wrong password puts an error row first and adds '@!' to the title.
            ceTwit.password = "wrong";
            App.Refresh();
            Assert.Equal("Error: Status:->User/Pass incorrect response from twitter api", App.Items()[0]);
            Assert.Contains("@!", App.Run(() => Main.Text));

            ceTwit.password = "alicepw";
            // Routing requests through a proxy at loopback port 1 makes them fail at the network
            // level, giving the general network error row.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            App.Refresh();
            Assert.Equal("Error: Status:->a general network error occured, refresh or try later", App.Items()[0]);
        }
        finally
        {
            ceTwit.password = "alicepw";
            WebRequest.DefaultWebProxy = proxy;
        }
        // With the settings restored, one refresh removes both the error row and the title marker.
        App.Refresh();
        Assert.DoesNotContain(App.Items(), t => t.StartsWith("Error"));
        Assert.DoesNotContain("@!", App.Run(() => Main.Text));
    }

    [Fact]
    public void AFailedAvatarLosesNoRowsAndZoomStillOpens()
    {
        string cacheDir = ceTwit.cacheDir;
        try
        {
            // The parent folder does not exist, so saving the new avatar fails.
            ceTwit.cacheDir = Path.Combine(App.Home, "no-such-folder", "cache");
            App.Service("carol", "http://twitter.com/statuses/update.xml", "status=no+avatar+for+this+one");
            App.Refresh();
            Assert.DoesNotContain(App.Items(), t => t.StartsWith("Error"));
            Assert.Contains(App.Items(), t => t.StartsWith("carol: Morning run"));
            // Return opens the zoom view of the selected row. The tweet text starts with a space.
            App.Select("carol: no avatar for this one");
            App.Key(Main, Keys.Return);
            Zoom zoom = App.Open<Zoom>();
            Assert.StartsWith(" no avatar for this one", App.Run(() => zoom.tweet.Text));
            App.Key(zoom, Keys.Return);
        }
        finally
        {
            ceTwit.cacheDir = cacheDir;
        }
    }

    [Fact]
    public void JumpClearAndPageThroughTheList()
    {
        App.Refresh();
        // Right moves the selection by a page, which is the form height divided by the row height.
        // For example, 320 / 40 gives 8 rows.
        int page = App.Run(() => Main.Height / Main.timeline2.ItemHeight);
        App.Run(() => Main.timeline2.SelectedIndex = 0);
        App.Key(Main, Keys.Right);
        Assert.Equal(page, App.Run(() => Main.timeline2.SelectedIndex));
        App.Key(Main, Keys.Left);
        Assert.Equal(0, App.Run(() => Main.timeline2.SelectedIndex));
        // Both handlers clear the selection to -1. The second one is tried from a middle row.
        App.Click(Main, "menuItem26_Click");
        Assert.Equal(-1, App.Run(() => Main.timeline2.SelectedIndex));
        App.Run(() => Main.timeline2.SelectedIndex = 4);
        App.Click(Main, "menuItem32_Click");
        Assert.Equal(-1, App.Run(() => Main.timeline2.SelectedIndex));
    }

    [Fact]
    public void PreventSleepReachesThePowerCall()
    {
        // Platform power calls are recorded in the file named by this variable. Deleting the file
        // first leaves only this test's calls.
        string log = Environment.GetEnvironmentVariable("COREDLL_LOG");
        File.Delete(log);
        // Turning the option on enables timer2, and one manual tick should make one power call.
        App.Click(Main, "menuItem22_Click");
        Assert.True(App.Field<Timer>(Main, "timer2").Enabled);
        App.Call(Main, "timer2_Tick", null, EventArgs.Empty);
        App.Click(Main, "menuItem22_Click");
        Assert.False(App.Field<Timer>(Main, "timer2").Enabled);
        // The log holds exactly one call, so turning the option off adds none.
        Assert.Equal("SetSystemPowerState(null, 0x10000, 0)\n", File.ReadAllText(log));
    }
}
