/*
 * Drives the posting features through the main form's menu handlers. Each test checks the outcome
 * in the service's request log, in what the service returns to a direct query, or in the timeline
 * after a refresh. All tests share the one running program from App.Start, so statuses and follows
 * added by one test are still there in the next. Tests that change the account or password set
 * them back afterwards. Update is the common send step: it types the text, sends it, and asserts
 * the status form closed and the shared reply and lock state were cleared.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ceTwit_sp;
using Microsoft.Win32;
using Xunit;

public class PostingTests
{
    static ceTwit Main => App.Main;

    public PostingTests() => App.Start();

    static void Update(status form, string append)
    {
        App.Run(() => form.statusText.Text += append);
        App.Click(form, "menuItem1_Click");
        // A successful send disposes the form. The static reply target, direct-message user and
        // threadLock must be reset, or the next status form would inherit them.
        Assert.True(App.Run(() => form.IsDisposed));
        Assert.Equal("", ceTwit.in_reply_to_status_id);
        Assert.Equal("", ceTwit.dUser);
        Assert.False(ceTwit.threadLock);
    }

    [Fact]
    public void AccountSavesEverySettingAndTheMainFormReadsThemBack()
    {
        Account form = App.SaveAccount("alice", "alicepw", "70", "5");
        Assert.True(App.Run(() => form.IsDisposed));
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey("ceTwit\\Settings"))
        {
            Assert.Equal(70, (int)key.GetValue("itemheight"));
            Assert.Equal(5, (int)key.GetValue("refreshTime"));
            Assert.Equal("alice-ping-key", key.GetValue("PingFMkey"));
        }
        Assert.Equal(70, App.Run(() => Main.timeline2.ItemHeight));
        // Clears the static settings so the asserts below can only pass if fetch_auth_info reads
        // them back from the registry.
        ceTwit.username = ceTwit.cacheDir = "";
        ceTwit.itemheight = ceTwit.refreshtime = 0;
        ceTwit.avatars = false;
        App.Call(Main, "fetch_auth_info");
        Assert.Equal("alice", ceTwit.username);
        Assert.Equal(App.CacheDir, ceTwit.cacheDir);
        Assert.Equal(70, ceTwit.itemheight);
        Assert.Equal(5, ceTwit.refreshtime);
        Assert.True(ceTwit.avatars);
        // Restores the item height 60 and refresh time 3 that Start saved, for the tests that
        // follow.
        App.SaveAccount("alice", "alicepw", "60", "3");
    }

    [Fact]
    public void UpdatePostsTheStatus()
    {
        App.Click(Main, "menuItem29_Click");
        // threadLock is expected to be set while the status form is open.
        Assert.True(ceTwit.threadLock);
        Update(App.Open<status>(), "hello from the phone");
        // Matches the service's log line: method, full URL, the authenticated user and each form
        // field.
        Assert.Contains("POST https://twitter.com/statuses/update.xml user=alice status=hello from the phone", App.ServiceLog());
        App.Refresh();
        Assert.Contains(App.Items(), t => t.StartsWith("alice: hello from the phone (web)"));
    }

    [Fact]
    public void UpdateWithAWrongPasswordShowsTheErrorAndStaysOpen()
    {
        // A static field changed here; the finally block restores it so later tests can
        // authenticate again.
        ceTwit.password = "wrong";
        try
        {
            App.Click(Main, "menuItem29_Click");
            status form = App.Open<status>();
            App.Run(() => form.statusText.Text = "never sent");
            App.Click(form, "menuItem1_Click");
            // The service answers bad credentials with 401, which the form shows as this message
            // while staying open.
            Assert.Equal("Error: User/Pass incorrect", App.Run(() => form.statusLabel.Text));
            Assert.False(App.Run(() => form.IsDisposed));
            App.Click(form, "menuItem2_Click");
            Assert.True(App.Run(() => form.IsDisposed));
        }
        finally
        {
            ceTwit.password = "alicepw";
        }
        // Asks the service directly, to confirm that the failed send posted nothing.
        Assert.DoesNotContain("never sent", App.Service("alice", "http://twitter.com/statuses/friends_timeline.xml"));
    }

    [Fact]
    public void ReplyPostsWithTheRepliedToStatusId()
    {
        App.Refresh();
        App.Select("bob: @alice how is it?");
        App.Click(Main, "menuItem7_Click");
        status form = App.Open<status>();
        Assert.Equal("@bob ", App.Run(() => form.statusText.Text));
        Update(form, "fine thanks");
        // The test expects bob's selected status to carry id 3 in the service.
        Assert.Contains("user=alice status=@bob fine thanks in_reply_to_status_id=3", App.ServiceLog());
    }

    [Fact]
    public void ReplyDirectMessageAndProfileWithNoSelectionDoNothing()
    {
        App.Refresh();
        // The test expects this handler to leave no row selected, so reply, direct message and
        // profile should open no form.
        App.Click(Main, "menuItem26_Click");
        int forms = App.Run(() => Application.OpenForms.Count);
        App.Click(Main, "menuItem7_Click");
        App.Click(Main, "menuItem8_Click");
        App.Click(Main, "menuItem10_Click");
        Assert.Equal(forms, App.Run(() => Application.OpenForms.Count));
    }

    [Fact]
    public void DirectMessageReachesTheOtherUser()
    {
        App.Refresh();
        App.Select("bob: ");
        App.Click(Main, "menuItem8_Click");
        status form = App.Open<status>();
        // The service turns a status of the form "D name text" into a direct message when name is
        // a known user.
        Assert.Equal("D bob ", App.Run(() => form.statusText.Text));
        Update(form, "see you there");
        string messages = App.Service("bob", "http://twitter.com/direct_messages.xml");
        Assert.Contains("<text>see you there</text>", messages);
        Assert.Contains("<sender_screen_name>alice</sender_screen_name>", messages);
    }

    [Fact]
    public void RetweetPostsTheTweetAgain()
    {
        App.Refresh();
        App.Select("carol: Morning run");
        App.Click(Main, "menuItem16_Click_1");
        status form = App.Open<status>();
        Assert.StartsWith("RT @carol: Morning run done, 5k by the river", App.Run(() => form.statusText.Text));
        // Appending nothing sends the retweet text exactly as the form filled it in.
        Update(form, "");
        App.Refresh();
        Assert.Contains(App.Items(), t => t.StartsWith("alice: RT @carol: Morning run done"));
    }

    [Fact]
    public void FollowAndStopFollowingChangeTheFriendsTimeline()
    {
        string friends = "http://twitter.com/statuses/friends_timeline.xml";
        App.Refresh();
        App.Select("dave: ");
        App.Click(Main, "menuItem25_Click");
        Follow form = App.Open<Follow>();
        Assert.Equal("Start following user?", App.Run(() => form.label1.Text));
        Assert.Equal("dave", App.Run(() => form.textBox1.Text));
        App.Click(form, "menuItem1_Click");
        Assert.Equal("Now following dave", App.Run(() => form.label1.Text));
        Assert.Contains("POST https://twitter.com/friendships/create/dave.xml user=alice", App.ServiceLog());
        App.Click(form, "menuItem2_Click");
        // Once alice follows dave, the service includes dave's statuses in her friends timeline.
        Assert.Contains("<screen_name>dave</screen_name>", App.Service("alice", friends));

        App.Select("dave: ");
        App.Click(Main, "menuItem24_Click");
        form = App.Open<Follow>();
        Assert.Equal("Stop following user?", App.Run(() => form.label1.Text));
        App.Click(form, "menuItem1_Click");
        App.Click(form, "menuItem2_Click");
        // The second click closes the form; after the destroy request dave's statuses must be gone
        // from the timeline.
        Assert.DoesNotContain("<screen_name>dave</screen_name>", App.Service("alice", friends));
    }

    [Fact]
    public void LastCommShowsTheLastResponse()
    {
        App.Refresh();
        App.Click(Main, "menuLastComm_Click");
        LastComm form = App.Open<LastComm>();
        string shown = App.Run(() => App.Field<TextBox>(form, "lastCommText").Text);
        // LastCommString holds the last response body, which after Refresh is the friends timeline
        // XML.
        Assert.Equal(ceTwit.LastCommString, shown);
        Assert.Contains("<statuses type=\"array\">", shown);
        App.Click(form, "menuItem1_Click");
        Assert.True(App.Run(() => form.IsDisposed));
    }

    [Fact]
    public void TwitpicUploadAppearsInTheTimelineWithItsLink()
    {
        twitPic form = App.UploadPicture("picture.png", 30, 20, "my picture");
        Assert.True(App.Run(() => form.IsDisposed));
        Assert.False(ceTwit.threadLock);
        // The service logs an upload by its byte count and leaves the password out, so the
        // expected line uses the size of the PNG written to disk.
        Assert.Contains("POST https://twitpic.com/api/uploadAndPost username=alice message=my picture media=<" + new FileInfo(Path.Combine(App.Home, "picture.png")).Length + " bytes>", App.ServiceLog());
        App.Refresh();
        // Any picture number is accepted, because earlier runs of this upload in the same process
        // take the lower numbers.
        Assert.Contains(App.Items(), t => Regex.IsMatch(t, @"^alice: my picture http://twitpic\.com/p\d+ \(web\)"));
    }
}
