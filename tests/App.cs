/*
 * Starts the program once and lets tests drive it from their own threads. Start builds the main
 * form on a separate STA thread and waits for its Load. It records the title and rows shown before
 * any account exists, saves alice's account and runs the start timer's handler by hand. Every
 * other helper marshals onto that UI thread through Main.Invoke and reaches handlers and fields by
 * name through reflection, so Start must run first, since Main is null until it does. Service and
 * ServiceLog read the HTTP service and its log in HOME directly, without going through the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ceTwit_sp;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The program as its users run it: one main form on a UI thread of its own, started with no saved
// account, then given alice's account through the Account form and loaded by its start timer.
// Tests run with run.sh, which points the program at the stand-in in stubs/services.
public static class App
{
    public static ceTwit Main;
    public static string FirstTitle;
    public static string[] FirstItems;
    public static string[] StartItems;
    public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
    public static readonly string CacheDir = Path.Combine(Home, "cache");
    public static readonly StringWriter Out = new StringWriter();

    public static void Start()
    {
        // Each test class calls Start from its constructor, so only the first call sets up. Later
        // calls return at once, and posts, follows and settings carry over from test to test.
        if (Main != null)
            return;
        // Synchronized, because both the UI thread and test threads write to Console.
        Console.SetOut(TextWriter.Synchronized(Out));
        Registry.CurrentUser.DeleteSubKeyTree("ceTwit", false);
        Directory.CreateDirectory(CacheDir);
        foreach (string f in Directory.GetFiles(Home).Where(f => Path.GetFileName(f).StartsWith("cache\\avatars\\")))
            File.Delete(f);
        ceTwit main = null;
        var ready = new ManualResetEvent(false);
        var ui = new Thread(() =>
        {
            main = new ceTwit();
            // Waiting for Load means the form's handle exists before any Invoke is made on it.
            main.Load += delegate { ready.Set(); };
            Application.Run(main);
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        ready.WaitOne();
        Main = main;
        FirstTitle = Run(() => Main.Text);
        // Read before SaveAccount, so these are the rows shown with no account.
        FirstItems = Run(() => Enumerable.Range(0, Main.timeline2.Items.Count).Select(i => Main.timeline2.Items[i].ToString()).ToArray());
        SaveAccount("alice", "alicepw", "60", "3");
        // Calls the timer's handler directly instead of waiting for the timer to fire.
        Click(Main, "loadTimer_Tick");
        StartItems = Items();
    }

    /// <summary>
    /// Invoke blocks until the delegate has run on the UI thread and rethrows its exception here.
    /// </summary>
    public static T Run<T>(Func<T> f) => (T)Main.Invoke(f);

    public static void Run(Action a) => Main.Invoke(a);

    public static object Call(object target, string method, params object[] args)
    {
        MethodInfo m = target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        return Run(() => m.Invoke(target, args));
    }

    /// <summary>
    /// Handlers get a null sender, so none of them may rely on it.
    /// </summary>
    public static void Click(object target, string handler) => Call(target, handler, null, EventArgs.Empty);

    // A key press as the message loop hands it on: the focused control's key processing first
    // (IsInputKey, else the form's dialog keys), then its window procedure, KeyPreview and KeyDown.
    public static void Key(Form form, Keys key) => Run(() =>
    {
        Control focused = form.ActiveControl ?? form;
        Message m = Message.Create(focused.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
        // WndProc is protected, so it is reached by reflection, and only when preprocessing did
        // not consume the key.
        if (focused.PreProcessControlMessage(ref m) != PreProcessControlState.MessageProcessed)
            typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(focused, new object[] { m });
    });

    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);

    /// <summary>
    /// Unlike Field, this finds only non-public fields.
    /// </summary>
    public static void SetField(object target, string name, object value) =>
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    /// <summary>
    /// Takes the newest live form of that type, so a form closed earlier is not picked up again.
    /// </summary>
    public static T Open<T>() where T : Form => Run(() => Application.OpenForms.OfType<T>().LastOrDefault(f => !f.IsDisposed));

    /// <summary>
    /// tweetText can hold more entries than the list shows; Take keeps only as many as there are
    /// rows.
    /// </summary>
    public static string[] Items() => Run(() => ceTwit.tweetText.Take(Main.timeline2.Items.Count).ToArray());

    public static int Select(string start)
    {
        int index = Array.FindIndex(Items(), t => t.StartsWith(start));
        Assert.True(index >= 0, "no row starts with " + start);
        Run(() => Main.timeline2.SelectedIndex = index);
        return index;
    }

    public static void Refresh() => Click(Main, "menuItem2_Click");

    public static Account SaveAccount(string user, string password, string itemheight, string refresh)
    {
        Click(Main, "menuItem3_Click");
        Account account = Open<Account>();
        Run(() =>
        {
            Field<TextBox>(account, "username").Text = user;
            Field<TextBox>(account, "password").Text = password;
            Field<TextBox>(account, "itemheight").Text = itemheight;
            Field<TextBox>(account, "cacheDir").Text = CacheDir;
            Field<TextBox>(account, "PingFMkey").Text = "alice-ping-key";
            Field<CheckBox>(account, "Avatars").Checked = true;
            Field<TextBox>(account, "refreshTime").Text = refresh;
        });
        Click(account, "menuItem1_Click");
        return account;
    }

    // Status > Twitpic: a blank picture of the given size, made in HOME as file, uploaded with the message.
    public static twitPic UploadPicture(string file, int width, int height, string message)
    {
        using (var bitmap = new Bitmap(width, height))
            bitmap.Save(Path.Combine(Home, file), System.Drawing.Imaging.ImageFormat.Png);
        Click(Main, "menuItem28_Click");
        Assert.True(ceTwit.threadLock);
        twitPic form = Open<twitPic>();
        Run(() => SetField(form, "picPath", Path.Combine(Home, file)));
        Run(() => form.statusText.Text = message);
        Click(form, "menuItem1_Click");
        return form;
    }

    // What the stand-in holds, asked directly as the given user.
    public static string Service(string user, string url, string post = null)
    {
        using (var client = new WebClient())
        {
            client.Credentials = new NetworkCredential(user, user + "pw");
            return post == null ? client.DownloadString(url) : client.UploadString(url, post);
        }
    }

    public static string ServiceLog() => File.ReadAllText(Path.Combine(Home, "services.log"));

    public static void WaitFor(Func<bool> done, int seconds = 15)
    {
        // Polls every 100 ms, so 15 seconds is 150 checks; the last assert checks once more after
        // the loop ends.
        for (int i = 0; i < seconds * 10 && !done(); i++)
            Thread.Sleep(100);
        Assert.True(done());
    }
}
