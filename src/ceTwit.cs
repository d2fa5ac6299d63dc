/*
 * Runs the main window of a Windows CE client that downloads status, reply and direct-message XML
 * from the Twitter API, keeps the entries in three static DataTables, and owner-draws one of them
 * into a list box. fetch_timeline parses each record into a ten-value row and stores it in the
 * merged table dt. Replies and direct messages also go into their own table, and any id already
 * present is skipped. tweetUpdate then sorts and trims a table, fills the parallel tweetText array
 * and rebuilds the list. The DrawItem handler reads the same row index back from the table picked
 * by whichever view menu item is checked. Refreshes come from the menu, from a load timer after
 * construction, or from a large-interval timer whose worker-thread tick marshals the fetch to the
 * UI thread and then enables a one-second timer that redraws the list and clears threadLock.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data;
using System.Net;
using System.IO;
using System.Xml;
using System.Globalization;
using Microsoft.Win32;
using System.Reflection;
using OpenNETCF.WindowsCE;
using OpenNETCF.WindowsCE.Notification;
using OpenNETCF.Windows.Forms;
using System.Runtime.InteropServices; 
using System.Web;

namespace ceTwit_sp
{
	public class ceTwit : System.Windows.Forms.Form
	{
        #region VAR

        /// <summary>
        /// Merged table: each fetched row is stored here once per id, whatever feed it came from,
        /// and error rows with id 0 land here while the Merged view is current.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// Holds rows from the replies feed only; dt also receives a copy of each new one.
        /// </summary>
        public static DataTable ReplyTable = new DataTable();
        /// <summary>
        /// Holds rows from the direct-message feed only; dt also receives a copy of each new one.
        /// </summary>
        public static DataTable DirectTable = new DataTable();
        /// <summary>
        /// Feed codes written to each row's type column and held in timeline; itemList_DrawItem
        /// compares the type column with Direct, so the three values must stay distinct.
        /// </summary>
        public static int Friends = 1;
        public static int Direct = 2;
        public static int Replies = 3;
        /// <summary>
        /// Current view code. fetch_timeline uses it to choose which table loses old error rows and
        /// gains new ones. Only the Merged menu handler assigns Friends to it; the Replies and
        /// Direct handlers leave it unchanged.
        /// </summary>
        public static int timeline = Friends;

        /// <summary>
        /// Channel values for the plain alternating backgrounds in itemList_DrawItem. They go
        /// straight into Color.FromArgb, so each must stay within 0 to 255.
        /// </summary>
        public static int evenR = 215;
        public static int evenG = 215;
        public static int evenB = 215;
        public static int oddR = 185;
        public static int oddG = 185;
        public static int oddB = 185;
        public static int replyR = 195;// Highlight replies
        public static int replyG = 255;// Highlight replies
        public static int replyB = 195;// Highlight replies
        public static int directR = 245;// Highlight direct
        public static int directG = 210;// Highlight direct
        public static int directB = 175;// Highlight direct

        /// <summary>
        /// When true, doAlert turns LED 1 on, and vibTimer turns it off 500 ms later.
        /// </summary>
        public static bool vibrate = false;
        public static string PingFMkey = "";
        /// <summary>
        /// Gates both the audio power-up and the play call in doAlert; fetch_auth_info does not
        /// load it.
        /// </summary>
        public static bool sound = false;
        /// <summary>
        /// A value shorter than two characters makes doAlert fall back to Owl.wav next to the
        /// executable.
        /// </summary>
        public static string soundpath = "";
        /// <summary>
        /// Only 7, 8 and 9 have a matching font in itemList_DrawItem; any other value leaves the
        /// entry text undrawn.
        /// </summary>
        public static int fontSize = 8;
        /// <summary>
        /// Holds the body of the latest response with each line feed widened to CR LF, or a
        /// description of the last failure; fetch_timeline clears it at the start of every call.
        /// </summary>
        public static string LastCommString = "";
        /// <summary>
        /// Off means avatars are neither downloaded for new rows nor drawn at full size.
        /// </summary>
        public static bool avatars = true;
        /// <summary>
        /// fetch_timeline raises it when a new reply or direct row is stored, and tweetUpdate
        /// lowers it after calling doAlert. New friend rows alone never raise it.
        /// </summary>
        public static bool newTweetNotify = false;
        /// <summary>
        /// When true, error text in LastCommString carries the exception's full ToString output
        /// instead of the short message.
        /// </summary>
        public static bool Debug = false;
        /// <summary>
        /// Root folder for cached avatars; avatarFile appends an avatars subfolder to it.
        /// </summary>
        public static string cacheDir = "";
        public static bool debug = false;

        private byte[] m_soundBytes = null;
        private static int POWER_STATE_IDLE = 0x00100000;
        /// <summary>
        /// Flag passed by timer2_Tick, which asks the system every 30 seconds to stay in the on
        /// state while Prevent Sleep is checked.
        /// </summary>
        private static int POWER_STATE_ON = 0x00010000;
        /// <summary>
        /// Written at the end of each fetch_timeline call and read by resetTitle, which marks the
        /// title and then clears it.
        /// </summary>
        public static bool netErr = false;
        private string m_fileName;
        
        /// <summary>
        /// Display text for each list entry, at the same index as timeline2's item. The action
        /// menus split it on ':' to recover the screen name. After trimming, tweetUpdate leaves at
        /// most 201 rows, so the 400 slots hold a full list. Slots past the current count keep
        /// older text.
        /// </summary>
        public static string[] tweetText = new string[400];

        /// <summary>
        /// When true, tweetUpdate appends a relative age such as (5min ago) to each non-error
        /// entry.
        /// </summary>
        public static bool displayTimestamp=true;
        const int POWER_NAME = 1;
        /// <summary>
        /// Id of the row chosen in menuItem7_Click, as text, taken from dt or ReplyTable. In the
        /// Direct view it keeps its previous value.
        /// </summary>
        public static string in_reply_to_status_id = "";
        /// <summary>
        /// Reassigned to this form before each child form opens; lit_Tick1 calls Invoke through it
        /// to reach the UI thread.
        /// </summary>
        public static ceTwit mainForm = null;

        /// <summary>
        /// Null until fetch_auth_info runs. When the settings key is missing it becomes an empty
        /// string, which makes the constructor show the configure prompt.
        /// </summary>
        public static string username = null;
        public static string password = null;
        /// <summary>
        /// Pixel height of each owner-drawn entry, loaded from the registry and applied to
        /// timeline2 in the constructor.
        /// </summary>
        public static int itemheight = 60;
        /// <summary>
        /// Screen name taken from the selected entry by the Direct Message action.
        /// </summary>
        public static string dUser = "";
        public static bool autoRefresh = false;
        public static bool autoRefreshStart = false;
        /// <summary>
        /// Minutes between automatic refreshes. With the default 3, lit first fires three minutes
        /// after it is set up and then every three minutes.
        /// </summary>
        public static int refreshtime = 3;

        /// <summary>
        /// While set, lit_Tick1 skips its work. The worker-driven chain clears it in
        /// refreshTimer_Tick, and the Refresh and Load 200 handlers clear it themselves.
        /// </summary>
        public static bool threadLock = false;

        /// <summary>
        /// Feed addresses. fetch_timeline picks a row's type and destination table by comparing the
        /// requested address with these fields using Equals, so callers must pass these fields or
        /// identical strings. The two friends addresses differ only in the item count they request.
        /// </summary>
        public static string URLFriend = "https://twitter.com/statuses/friends_timeline.xml?count=40";
        public static string URLFriend200 = "https://twitter.com/statuses/friends_timeline.xml?count=200";
        public static string URLDirect = "https://twitter.com/direct_messages.xml";
        public static string URLReplies = "https://twitter.com/statuses/replies.xml";

        /// <summary>
        /// Set to 0 by Stop Following and to 1 by Follow just before the Follow form opens.
        /// </summary>
        public static int followOperation=0;

        /// <summary>
        /// Drives auto-refresh. It stays disabled until Auto Refresh is toggled on or
        /// loadTimer_Tick starts it on first run.
        /// </summary>
        LargeIntervalTimer lit = new LargeIntervalTimer();
        /// <summary>
        /// Used by doAlert and vibTimer_Tick to switch LED 1 on and off.
        /// </summary>
        Led l = new Led();

        /// <summary>
        /// Lets loadTimer_Tick fetch all three feeds and possibly start auto-refresh only on its
        /// first tick.
        /// </summary>
        public bool firstrun = true;

        /// <summary>
        /// Three fixed-size fonts; itemList_DrawItem picks one by matching fontSize.
        /// </summary>
        Font m_itemTitleFont7 = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
        Font m_itemTitleFont8 = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Regular);
        Font m_itemTitleFont9 = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
        Brush m_itemTitleBrush = new SolidBrush(Color.Black);
        Font m_itemDetailFont = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);
        Font m_itemDetailBoldFont = new Font(FontFamily.GenericSansSerif, fontSize, FontStyle.Regular);
        Brush m_itemDetailBrush = new SolidBrush(Color.Black);
        Pen m_blackPen = new Pen(Color.Black);
        /// <summary>
        /// Three-pixel pen in the yellow highlight colour, used to outline the avatar of a
        /// favorited row.
        /// </summary>
        Pen m_redPen = new Pen(highlight, 3);
        /// <summary>
        /// Appended to the About/Update address in menuItem27_Click.
        /// </summary>
        public static string version = "ceTwitsp 2.1 build 1014 1/19/2009";
        /// <summary>
        /// Prefix of the window text written by resetTitle.
        /// </summary>
        public static string title = "ceTwit";
        static Color highlight = System.Drawing.Color.FromArgb(255, 255, 0);
        /// <summary>
        /// Signature used to invoke enableRefreshTimer on the UI thread; the string argument is
        /// ignored.
        /// </summary>
        private delegate void TickerDelegate(string s);
        TickerDelegate tickerDelegate1;

        private int m_titleHeight = 0;

        #region WCE API Wrapper
        [DllImport("Aygshell.dll")]
        private static extern void SHIdleTimerReset();

        /// <summary>
        /// Windows CE power call. timer2_Tick passes a null state name and lets the flag select the
        /// state.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        /// <summary>
        /// Given a file name together with SND_FILENAME. doAlert adds SND_ASYNC (together 0x20001),
        /// so the call returns while the sound plays.
        /// </summary>
        [DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        static extern int WCE_PlaySound(string szSound, IntPtr hMod, int flags);


        /// <summary>
        /// PlaySound bit flags; doAlert casts them to int before OR-ing them.
        /// </summary>
        enum Flags
        {
            SND_SYNC = 0x0000,  /* play synchronously (default) */
            SND_ASYNC = 0x0001,  /* play asynchronously */
            SND_NODEFAULT = 0x0002,  /* silence (!default) if sound not found */
            SND_MEMORY = 0x0004,  /* pszSound points to a memory file */
            SND_LOOP = 0x0008,  /* loop the sound until next sndPlaySound */
            SND_NOSTOP = 0x0010,  /* don't stop any currently playing sound */
            SND_NOWAIT = 0x00002000, /* don't wait if the driver is busy */
            SND_ALIAS = 0x00010000, /* name is a registry alias */
            SND_ALIAS_ID = 0x00110000, /* alias is a predefined id */
            SND_FILENAME = 0x00020000, /* name is file name */
            SND_RESOURCE = 0x00040004, /* name is resource name or atom */
        }

        /// <summary>
        /// Device power levels for SetDevicePower. D0 is full power, the higher numbers are lower
        /// power states, and Unspecified is -1.
        /// </summary>
        public enum DevicePowerState : int
        {
            Unspecified = -1,
            D0 = 0,
            D1,
            D2,
            D3,
            D4
        }



        /// <summary>
        /// doAlert calls this with device WAV1:, flags 1 and state D0 before playing a sound.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetDevicePower(string pvDevice,int dwDeviceFlags,DevicePowerState DeviceState);
        #endregion
        #endregion


        #region default
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem menuItem10;
        /// <summary>
        /// Owner-drawn list. Each item is an empty ListItem, and all visible text comes from
        /// tweetText at the same index.
        /// </summary>
        public OpenNETCF.Windows.Forms.ListBox2 timeline2;
        private System.Windows.Forms.MenuItem menuItem11;
        /// <summary>
        /// Auto Refresh item; its Checked state lets litControl(true) re-enable lit.
        /// </summary>
        private System.Windows.Forms.MenuItem menuItem17;
        private System.Windows.Forms.MenuItem menuItem22;
        /// <summary>
        /// 30-second timer behind Prevent Sleep.
        /// </summary>
        private System.Windows.Forms.Timer timer2;
        public System.Windows.Forms.MenuItem menuItem1;
        /// <summary>
        /// 300 ms delay. The constructor enables it, and loadTimer_Tick disables it first thing, so
        /// it fires once after the form is up.
        /// </summary>
        public System.Windows.Forms.Timer loadTimer;
        private System.Windows.Forms.MenuItem menuItem23;
        private System.Windows.Forms.MenuItem menuItem24;
        private System.Windows.Forms.MenuItem menuItem25;
        private System.Windows.Forms.MenuItem menuItem26;
        private System.Windows.Forms.MenuItem menuItem27;
        private System.Windows.Forms.MenuItem menuItem28;
        private System.Windows.Forms.MenuItem menuItem29;
        private System.Windows.Forms.ImageList stockImagelist;
        private System.Windows.Forms.MenuItem menuItem30;
        private System.Windows.Forms.MenuItem menuItem32;
        /// <summary>
        /// One-second timer enabled from the worker tick. Its handler turns it off at once, so it
        /// acts as a single delayed redraw on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer refreshTimer;
        public System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.MenuItem menuLastComm;
        /// <summary>
        /// 500 ms timer that switches LED 1 back off after an alert.
        /// </summary>
        private System.Windows.Forms.Timer vibTimer;
        private System.Windows.Forms.MenuItem menuItem13;
        private System.Windows.Forms.MenuItem menuItem16;
        /// <summary>
        /// Merged, Replies and Direct view items. Their Checked states, not timeline, decide which
        /// table refreshTimer_Tick, loadTimer_Tick and itemList_DrawItem read, and timelineChecks
        /// leaves exactly one of them checked.
        /// </summary>
        public System.Windows.Forms.MenuItem menuItem12;
        public System.Windows.Forms.MenuItem menuItem14;
        public System.Windows.Forms.MenuItem menuItem15;
        private System.Windows.Forms.MenuItem menuItem18;
        #endregion

		/// <summary>
		/// Builds the form, hooks the worker timer and owner drawing, defines the three tables and
		/// loads settings. It then either shows a setup prompt or queues the first fetch through
		/// loadTimer.
		/// </summary>
		public ceTwit()
		{
			//
			// Required for Windows Form Designer support
			//
            
			InitializeComponent();
            // lit raises Tick on a worker thread, so lit_Tick1 has to marshal before touching
            // tables or controls.
            lit.Tick += new EventHandler(lit_Tick1);
		    tickerDelegate1 = new TickerDelegate(enableRefreshTimer);
            this.timeline2.DrawItem += new OpenNETCF.Windows.Forms.DrawItemEventHandler(itemList_DrawItem);
            // OwnerDrawFixed gives every entry the same ItemHeight and sends all painting through
            // itemList_DrawItem.
            this.timeline2.DrawMode = OpenNETCF.Windows.Forms.DrawMode.OwnerDrawFixed;
           
            // Column order must match the positions fetch_timeline fills in newrow: 0 id, 1 name,
            // 2 screen_name, 3 text, 4 image, 5 date, 6 realDate, 7 type, 8 favorited, 9
            // in_reply_to. Rows.Add with an object array assigns values by position.
            dt.Columns.Add("id", System.Type.GetType("System.Int64"));
            dt.Columns.Add("name", System.Type.GetType("System.String"));
            dt.Columns.Add("screen_name", System.Type.GetType("System.String"));
            dt.Columns.Add("text", System.Type.GetType("System.String"));
            dt.Columns.Add("image", System.Type.GetType("System.String"));
            dt.Columns.Add("date", System.Type.GetType("System.String"));
            dt.Columns.Add("realDate", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("type", System.Type.GetType("System.Int32"));
            dt.Columns.Add("favorited", System.Type.GetType("System.Boolean"));
            dt.Columns.Add("in_reply_to", System.Type.GetType("System.String"));

            // Same ten columns as dt, so one newrow array fits either table.
            ReplyTable.Columns.Add("id", System.Type.GetType("System.Int64"));
            ReplyTable.Columns.Add("name", System.Type.GetType("System.String"));
            ReplyTable.Columns.Add("screen_name", System.Type.GetType("System.String"));
            ReplyTable.Columns.Add("text", System.Type.GetType("System.String"));
            ReplyTable.Columns.Add("image", System.Type.GetType("System.String"));
            ReplyTable.Columns.Add("date", System.Type.GetType("System.String"));
            ReplyTable.Columns.Add("realDate", System.Type.GetType("System.DateTime"));
            ReplyTable.Columns.Add("type", System.Type.GetType("System.Int32"));
            ReplyTable.Columns.Add("favorited", System.Type.GetType("System.Boolean"));
            ReplyTable.Columns.Add("in_reply_to", System.Type.GetType("System.String"));

            // Same ten columns again, for direct messages.
            DirectTable.Columns.Add("id", System.Type.GetType("System.Int64"));
            DirectTable.Columns.Add("name", System.Type.GetType("System.String"));
            DirectTable.Columns.Add("screen_name", System.Type.GetType("System.String"));
            DirectTable.Columns.Add("text", System.Type.GetType("System.String"));
            DirectTable.Columns.Add("image", System.Type.GetType("System.String"));
            DirectTable.Columns.Add("date", System.Type.GetType("System.String"));
            DirectTable.Columns.Add("realDate", System.Type.GetType("System.DateTime"));
            DirectTable.Columns.Add("type", System.Type.GetType("System.Int32"));
            DirectTable.Columns.Add("favorited", System.Type.GetType("System.Boolean"));
            DirectTable.Columns.Add("in_reply_to", System.Type.GetType("System.String"));
            
            // Must run before the check below, because it turns a missing settings key into empty
            // credentials.
            fetch_auth_info();
            // Puts the current time in the title without the error mark.
            resetTitle(false);
            // Only when both credentials are empty is the account treated as unconfigured; if just
            // one is set, fetching still starts.
            if (username == "" && password == "")
            {
                // A plain string item. itemList_DrawItem paints nothing while the credentials are
                // empty.
                timeline2.Items.Add("Please configure an account");
            }
            else
            {
                // Checks the Merged item; timeline already holds Friends from its initializer.
                timelineChecks(Friends);
                // The first fetch waits for loadTimer, so the form can appear before the network
                // calls block.
                loadTimer.Enabled = true;
            }
            // Assigned before any tick can occur, so lit_Tick1 and the child forms find it
            // non-null.
            mainForm = this;
            // Applies itemheight in both cases, because fetch_auth_info only sets the list height
            // when the key exists.
            this.timeline2.ItemHeight = itemheight;
		}
		/// <summary>
		/// Load
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
            this.BringToFront();
		}
		#region the menu stuff

        private void menuItem1_Click(object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// Enabling takes effect only while Auto Refresh is checked, but disabling always applies.
        /// For example, litControl(true) with the item unchecked leaves lit off.
        /// </summary>
        public void litControl(bool state)
        {
            if (menuItem17.Checked || !state)
            {
                lit.Enabled = state;
            }
        }
        private void lit_Tick1(object sender, System.EventArgs e) {
     // A tick that finds threadLock set does nothing, so it never overlaps a manual refresh or an
     // open status form. Once set here, the lock stays set until refreshTimer_Tick clears it.
     if (!threadLock) {
      threadLock=true;
      // The timer ticks on a worker thread: the shared tables are filled on the UI thread.
      mainForm.Invoke(new EventHandler(delegate {
       // Direct and replies are fetched before the friends feed. dt keeps the first row stored for
       // each id, so a status delivered by several feeds keeps the type of the earliest one.
       fetch_timeline(URLDirect);
       fetch_timeline(URLReplies);
       fetch_timeline(URLFriend);
      }));
      // This second Invoke only enables refreshTimer; the redraw happens a second later in
      // refreshTimer_Tick on the UI thread.
      mainForm.Invoke(this.tickerDelegate1,new object[] { DateTime.Now.ToString()});
     }
    }
    private void enableRefreshTimer(string s)
    {
        refreshTimer.Enabled=true;
    }
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
            // Set again before the Account form opens, so that form can reach this window through
            // the static.
            mainForm = this;
            Account tFac = new Account();
            tFac.Show();
			
		}
		
	
		#endregion

		#region useful functions

		// Get what we saved last time
		private void fetch_auth_info() 
        {
			// Reads HKCU\ceTwit\Settings. A missing key leaves most statics at their field
			// defaults but forces empty credentials, height 60 and avatars off.
			RegistryKey rk = Registry.CurrentUser.OpenSubKey("ceTwit\\Settings");

			if(rk !=null)
			{
				try 
				{
					// GetValue defaults apply only to missing values. A value stored with another
					// registry type makes a cast throw; the finally still closes the key, and the
					// exception then leaves the constructor.
					username = (string) rk.GetValue("Username", "");
					password = (string) rk.GetValue("Password", "");

					itemheight = (int) rk.GetValue("itemheight", 60);
					cacheDir = (string) rk.GetValue("cacheDir", "");
                    PingFMkey = (string)rk.GetValue("PingFMkey", "");
					// Convert.ToBoolean accepts stored text such as True, or a number, unlike the
					// direct casts used for the strings and ints.
					avatars = System.Convert.ToBoolean(rk.GetValue("Avatars", false));
					
                    refreshtime = (int)rk.GetValue("refreshTime", 3);
                    vibrate = System.Convert.ToBoolean(rk.GetValue("vibrate", false));
                    soundpath = (string)rk.GetValue("soundpath", "");
                    autoRefreshStart = System.Convert.ToBoolean(rk.GetValue("autoRefreshStart", false));
				}
				finally 
				{
					rk.Close(); 
				}
                // Applies the stored height to the list immediately.
                this.timeline2.ItemHeight = itemheight;
			}
            else
            {
                username = "";
                password = "";
                itemheight = 60;
                avatars = false;
            }
		}		
		/// <summary>
		/// Downloads one feed with basic authentication, reads it with a forward-only XML reader,
		/// and turns each status or direct_message record into a ten-value row. Child values are
		/// gathered into locals as their elements pass. The row is built when a record element is
		/// met after a screen name was collected, and the locals are then reset. On failure it adds
		/// an id-0 error row to the current view's table and describes the failure in
		/// LastCommString. It ends by storing the error flag in netErr.
		/// </summary>
		private void fetch_timeline(string urlIn)
		{
			string tmpMessage = "";
			string tmpName = "";
            string tmpSource="";
            string tmpid = "";
			string authName = "";
            string authAvatar = "";
            Boolean favorited = false;
            Boolean boolError = false;
            string inreplyto = "";
            string statusCodeString = "";
            string tmpDate="";
            Boolean rowdup = false;
            // One array is reused for every row, because Rows.Add(object[]) builds a new DataRow
            // from its values.
            Object[] newrow = new object[10];

			LastCommString = "";

            // Clears error rows only from the table of the current view; error rows in the other
            // tables stay until their view is current during a fetch.
            if (timeline == Friends)
            {
                clearErrors(ref dt);
            }
            else if (timeline == Replies)
            {
                clearErrors(ref ReplyTable);
            }
            else if (timeline == Direct)
            {
                clearErrors(ref DirectTable);
            }

            // Stops the request from sending Expect: 100-continue and waiting for an interim reply
            // before the body.
            ServicePointManager.Expect100Continue = false;
			try
			{
				HttpWebRequest httpWebReq = WebRequest.Create(urlIn) as HttpWebRequest;
				CredentialCache myCredentialCache	= new CredentialCache();
				// Credentials are registered for the Basic scheme at this exact URI.
				myCredentialCache.Add(new Uri(urlIn), "Basic" , new NetworkCredential(username, password));
				httpWebReq.Credentials =	myCredentialCache;
                // Ten-second timeout. A timeout surfaces as a WebException without a response and
                // becomes the general network error row.
                httpWebReq.Timeout = 10 * 1000;

                using (HttpWebResponse httpWebResponse = httpWebReq.GetResponse() as HttpWebResponse)
                {

                    StreamReader responseStreamReader = new StreamReader(httpWebResponse.GetResponseStream());

                    statusCodeString = httpWebResponse.StatusCode.ToString();
                    // Error statuses such as 401 make GetResponse throw WebException and are
                    // handled below; any other non-OK status that still returns a response skips
                    // parsing and adds no rows.
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                    {
                     
                        try
                        {
                            LastCommString = responseStreamReader.ReadToEnd();
                            LastCommString = LastCommString.Replace("\n", "\r\n");
                        }
                        catch
                        {
                            // A read failure appends a marker and still parses whatever text was
                            // read; malformed XML then raises the XmlException handled below.
                            LastCommString += " Response error from twitter trying to recover ";
                        }

                        // The reader parses the saved string instead of the response stream, so
                        // LastCommString keeps the complete body.
                        MemoryStream msLastComm = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(LastCommString));

                        XmlTextReader timelineXml = new XmlTextReader(msLastComm);
                        // No resolver, so external DTDs and entities are never fetched.
                        timelineXml.XmlResolver = null;


                        while (timelineXml.Read())
                        {
                            XmlNodeType nType = timelineXml.NodeType;
                            // Because && binds tighter than ||, this matches every start element
                            // plus the end tag of a status or direct_message. The record case
                            // therefore runs at both ends of a record. At the start tag authName
                            // is empty unless the previous record ended without one, so rows are
                            // added at the end tag.
                            if (nType == XmlNodeType.Element || nType == XmlNodeType.EndElement && (timelineXml.Name == "status" || timelineXml.Name == "direct_message"))
                            {
                                switch (timelineXml.Name)
                                {
                                    // In the direct feed or the Direct view, the first id in a
                                    // record wins, so the ids of nested sender and recipient
                                    // entries do not replace the message id. Elsewhere an id is
                                    // taken only once created_at has been read and while no id is
                                    // held, so ids before created_at are skipped and later ones
                                    // ignored.
                                    case "id":
                                        if (timeline == Direct || urlIn.Equals(URLDirect))
                                        {
                                            if (tmpid.Equals(""))
                                            {
                                                tmpid = timelineXml.ReadString();
                                            }
                                        }
                                        else if (!tmpDate.Equals("") && tmpid.Equals(""))
                                        {
                                            tmpid = timelineXml.ReadString();
                                        }
                                        break;
                                    case "text":
                                        // Entity-decoded, so &amp; and &lt; in the feed display as
                                        // & and <.
                                        tmpMessage = HttpUtility.HtmlDecode(timelineXml.ReadString());
                                        break;
                                    case "error":
                                        // Appended to statusCodeString, which appears only in
                                        // error rows built by the WebException handler.
                                        statusCodeString += timelineXml.ReadString();
                                        break;
                                    case "profile_image_url":
                                        // The direct feed keeps the first avatar URL met in a
                                        // record; the other feeds keep the last one.
                                        if (timeline == Direct || urlIn.Equals(URLDirect))
                                        {
                                            if (authAvatar.Equals(""))
                                            {
                                                authAvatar = timelineXml.ReadString();
                                            }
                                        }
                                        else
                                        {
                                            authAvatar = timelineXml.ReadString();
                                        }
                                        break;
                                    case "in_reply_to_status_id":
                                        inreplyto = timelineXml.ReadString();

                                        break;
                                    case "source":
                                        tmpSource = timelineXml.ReadString();
                                        // Strips a link wrapper by keeping the text between the
                                        // first '>' and the last '<'; for <a ...>Client</a> this
                                        // gives Client. A source with no '>' is kept as it is.
                                        if (tmpSource.IndexOf(">") > 0)
                                        {
                                            tmpSource = tmpSource.Substring(tmpSource.IndexOf(">") + 1, tmpSource.LastIndexOf("<") - tmpSource.IndexOf(">") - 1);

                                        }
                                        break;
                                    case "favorited":
                                        // favorited only ever turns true here and is reset after
                                        // each stored row.
                                        if (timelineXml.ReadString().Equals("true"))
                                        {
                                            favorited = true;
                                        }
                                        break;
                                    case "recipient_screen_name":
                                        // recipient_screen_name, sender_screen_name and
                                        // screen_name all write authName. In the direct feed the
                                        // first of them in a record wins; elsewhere the last one
                                        // does.
                                        if (timeline == Direct || urlIn.Equals(URLDirect))
                                        {
                                            if (authName.Equals(""))
                                            {
                                                authName = timelineXml.ReadString();
                                            }
                                        }
                                        else
                                        {
                                            authName = timelineXml.ReadString();
                                        }
                                        break;
                                    case "sender_screen_name":
                                        if (timeline == Direct || urlIn.Equals(URLDirect))
                                        {
                                            if (authName.Equals(""))
                                            {
                                                authName = timelineXml.ReadString();
                                            }
                                        }
                                        else
                                        {
                                            authName = timelineXml.ReadString();
                                        }
                                        break;
                                    case "screen_name":
                                        if (timeline == Direct || urlIn.Equals(URLDirect))
                                        {
                                            if (authName.Equals(""))
                                            {
                                                authName = timelineXml.ReadString();
                                            }
                                        }
                                        else
                                        {
                                            authName = timelineXml.ReadString();
                                        }
                                        break;
                                    case "created_at":
                                        tmpDate = timelineXml.ReadString();
                                        break;
                                    case "name":
                                        // name has no guard, so the last name element seen in a
                                        // record is kept.
                                        tmpName = timelineXml.ReadString();
                                        break;
                                    case "status":
                                    case "direct_message":

                                        // A record with no screen name adds nothing, and its
                                        // collected values carry over into the next record.
                                        if (!authName.Equals(""))
                                        {

                                            // Convert.ToInt64 throws on an empty or non-numeric
                                            // id. The general catch then ends the whole parse with
                                            // an error row.
                                            newrow[0] = System.Convert.ToInt64(tmpid);
                                            newrow[1] = tmpName;
                                            newrow[2] = authName;
                                            // The stored text carries the client name in
                                            // parentheses; for example, hello with source Client
                                            // becomes hello (Client).
                                            newrow[3] = tmpMessage + " (" + tmpSource + ")";
                                            newrow[4] = authAvatar;
                                            newrow[5] = tmpDate;
                                            // parseDate throws FormatException on an unexpected
                                            // date layout, which also ends the parse through the
                                            // general catch.
                                            newrow[6] = parseDate(tmpDate);

                                            // The type comes from which address was requested. An
                                            // address matching none of the four leaves position 7
                                            // holding the previous row's value.
                                            if (urlIn.Equals(URLDirect))
                                            {
                                                newrow[7] = Direct;
                                            }
                                            else if (urlIn.Equals(URLFriend) || urlIn.Equals(URLFriend200))
                                            {
                                                newrow[7] = Friends;
                                            }
                                            else if (urlIn.Equals(URLReplies))
                                            {
                                                newrow[7] = Replies;
                                            }
                                            newrow[8] = favorited;
                                            newrow[9] = inreplyto;

                                            if (urlIn.Equals(URLReplies))
                                            {
                                                // Linear scan over the stored ids. A match means the
                                                // row already exists, so nothing is added and no
                                                // alert is raised.
                                                foreach (DataRow tdr in ReplyTable.Rows)
                                                {
                                                    if (tdr["id"].Equals(System.Convert.ToInt64(tmpid)))
                                                    {
                                                        rowdup = true;
                                                    }
                                                }
                                                if (rowdup == false)
                                                {
                                                    ReplyTable.Rows.Add(newrow);
                                                    newTweetNotify = true;
                                                }
                                            }
                                            else if (urlIn.Equals(URLDirect))
                                            {
                                                foreach (DataRow tdr in DirectTable.Rows)
                                                {
                                                    if (tdr["id"].Equals(System.Convert.ToInt64(tmpid)))
                                                    {
                                                        rowdup = true;
                                                    }
                                                }
                                                if (rowdup == false)
                                                {
                                                    DirectTable.Rows.Add(newrow);
                                                    newTweetNotify = true;
                                                }

                                            }
                                            // Reset before the merged-table check, which runs for
                                            // every feed, so each row also lands in dt unless dt
                                            // already holds its id.
                                            rowdup = false;
                                            foreach (DataRow cdr in dt.Rows)
                                            {

                                                if (cdr["id"].Equals(System.Convert.ToInt64(tmpid)))
                                                {
                                                    rowdup = true;
                                                }
                                            }

                                            if (rowdup == false)
                                            {
                                                dt.Rows.Add(newrow);
                                                // Avatars are downloaded synchronously on this
                                                // thread, and only for rows newly added to dt.
                                                if (avatars == true)
                                                {
                                                    try
                                                    {
                                                        download_avatar(authAvatar, authName);
                                                    }
                                                    catch (System.Exception)
                                                    {
                                                        // No cached avatar: the row is drawn with the stock image.
                                                    }
                                                }
                                            }

                                            // Reset after each stored row. tmpSource and inreplyto
                                            // are not cleared, so a record without them reuses the
                                            // previous record's values.
                                            tmpName = "";
                                            authAvatar = "";
                                            tmpMessage = "";
                                            authName = "";
                                            tmpDate = "";
                                            favorited = false;
                                            tmpid = "";

                                            rowdup = false;

                                        }
                                        break;


                                    default:
                                        break;
                                }
                            }

                        }
                        // Both readers wrap the in-memory copy only; the response itself is
                        // released by the enclosing using block.
                        msLastComm.Close();
                        timelineXml.Close();
                    }
                    responseStreamReader.Close();
                }
			}
            catch (System.Xml.XmlException xmlex)
            {
                LastCommString = "XML Response Error: " + xmlex;
                boolError = true;
            }
            catch (System.Net.WebException webex)
            {
                // An HTTP response inside the exception gives a status-specific message: 401 gets
                // the credentials message, and any other status is named by its code. No response,
                // as with a timeout or name lookup failure, gives the general message.
                if (webex.Response is HttpWebResponse)
                {
                    if ((webex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        statusCodeString = "User/Pass incorrect response from twitter api";
                    }
                    else
                    {
                        statusCodeString = "HTTP Network Error: " + (webex.Response as HttpWebResponse).StatusCode.ToString();
                    }
                }
                else
                {
                    statusCodeString = "a general network error occured, refresh or try later";
                }

                // Error rows use id 0, which clearErrors and tweetUpdate recognise. The type is
                // the current view's code, so the row shows in that view.
                newrow[0] = 0;
                newrow[1] = "Error";
                newrow[2] = "Error";
                newrow[3] = "Status:->" + statusCodeString;
                newrow[4] = "";
                newrow[5] = DateTime.Now.ToString();
                newrow[6] = DateTime.UtcNow.ToString();
                newrow[7] = timeline;
                newrow[8] = false;
                newrow[9] = "";


                // The error row goes only into the current view's table; the other tables are left
                // as they were.
                if (timeline == Friends)
                {
                    dt.Rows.Add(newrow);
                }
                else if (timeline == Replies)
                {
                    ReplyTable.Rows.Add(newrow);
                }
                else if (timeline == Direct)
                {
                    DirectTable.Rows.Add(newrow);
                }

                // Debug keeps any body already read and adds the full exception text; otherwise
                // the short message and the status text replace it.
                if (Debug == true)
                {
                    LastCommString = LastCommString + "Error:" + webex.ToString();
                }
                else
                {
                    LastCommString = "A network error occured, the twitter API is likely broken or offline ";
                    LastCommString += statusCodeString;

                }
                boolError = true;
                netErr = boolError;

            }
            catch (System.Exception ex)
            {
                // Catches everything else, including bad ids, bad dates and a missing avatar cache
                // folder (hit inside download_avatar's own catch, so not here). The row uses the
                // same id-0 shape as above, with a fixed text.
                newrow[0] = 0;
                newrow[1] = "Error";
                newrow[2] = "Error";
                newrow[3] = "A Network error or timeout occured, API offline or network connection is down";
                newrow[4] = "";
                newrow[5] = DateTime.Now.ToString();
                newrow[6] = DateTime.UtcNow.ToString();
                newrow[7] = timeline;
                newrow[8] = false;
                newrow[9] = "";

                if (timeline == Friends)
                {
                    dt.Rows.Add(newrow);
                }
                else if (timeline == Replies)
                {
                    ReplyTable.Rows.Add(newrow);
                }
                else if (timeline == Direct)
                {
                    DirectTable.Rows.Add(newrow);
                }

                if (Debug == true)
                {
                    LastCommString = LastCommString + "Error:" + ex;
                }
                else
                {
                    LastCommString = "A network error occured, the twitter API is likely broken or offline ";
                    LastCommString += statusCodeString;

                }
                boolError = true;
            }
            // netErr is written on every path, so a successful fetch clears the flag left by an
            // earlier failure.
            netErr = boolError;
		}
        /// <summary>
        /// Saves the image at imageUrl as a JPEG in the avatar cache, unless a cached copy was
        /// created within the last 24 hours. Request and image errors propagate to the caller.
        /// </summary>
        public static void download_avatar(string imageUrl, string screen_name)
        {
            // File for local cache
            string picAddress = imageUrl;
            // The base name is everything after the last '/', so .../x/pic.png gives pic.png.
            string baseName = picAddress.Substring(picAddress.LastIndexOf("/") + 1);
            string avatarPath = avatarFile(screen_name, baseName);
            // Starts above the 24-hour limit, so a file that does not exist is always downloaded.
            TimeSpan fileSince = TimeSpan.FromHours(30);
            if (File.Exists(avatarPath))
            {
                DateTime aDay = DateTime.Now;

                // The age is measured from the file's creation time, not its last write time.
                fileSince = aDay - File.GetCreationTime(avatarPath);
            }

            // For example, a file created 10 hours ago returns early, while one created 26 hours
            // ago is downloaded again.
            if (File.Exists(avatarPath) && fileSince.TotalHours < 24)
            {
                return;
            }

            HttpWebRequest wrdlWebRequest = (HttpWebRequest)WebRequest.Create(imageUrl);
            // Retreive the web response
            using (HttpWebResponse wrdlWebResponse = (HttpWebResponse)wrdlWebRequest.GetResponse())
            using (Stream wrdstreamResponse = wrdlWebResponse.GetResponseStream())
            using (Image im = new Bitmap(wrdstreamResponse))
            {
                // Saved in JPEG format whatever the source format, under the name built by
                // avatarFile, which keeps the source extension.
                im.Save(avatarPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// Builds the cache path screen_name-baseName under cacheDir\avatars, replacing characters
        /// that Windows forbids in file names with '_'. For example, bob with pic?s=1.jpg gives
        /// bob-pic_s=1.jpg. itemList_DrawItem rebuilds the path from the row in the same way, so
        /// the two always agree.
        /// </summary>
        private static string avatarFile(string screen_name, string baseName)
        {
            string name = screen_name + "-" + baseName;
            foreach (char c in new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' })
            {
                name = name.Replace(c, '_');
            }
            return cacheDir + @"\avatars\" + name;
        }

        /// <summary>
        /// Sorts a table newest first, trims it to 201 rows, refills tweetText and rebuilds the
        /// list. The table is passed by ref because sorting replaces it with a new DataTable. When
        /// a static field is passed, that field then refers to the sorted copy, and the draw and
        /// action handlers index into it.
        /// </summary>
        private void tweetUpdate(ref DataTable dt1)
        {
            try
            {
                int tmpint = 0;
                // Tables of two rows or fewer are left in their insertion order.
                if (dt1.Rows.Count > 2)
                {
                    DataView dv = dt1.DefaultView;
                    dv.Sort = "realDate Desc";
                    // ToTable returns a new table in the view's order, and the caller's field is
                    // switched to it.
                    dt1 = dv.ToTable();
                }

                // Rows whose position is above 200 are deleted. For example, 250 rows keep
                // positions 0 to 200, so the 201 newest stay and 49 go; Delete only marks them and
                // AcceptChanges removes them.
                if (dt1.Rows.Count > 200)
                {
                    // Select returns a separate array, so marking rows deleted does not disturb
                    // the loop.
                    foreach (DataRow dr in dt1.Select())
                    {
                        if (tmpint > 200)
                        {
                            dr.Delete();
                        }
                        tmpint++;
                    }
                    // From here tmpint is the shared index into tweetText and the list items.
                    tmpint = 0;
                    dt1.AcceptChanges();
                }
                Cursor.Current = Cursors.WaitCursor;
                timeline2.BeginUpdate();
                timeline2.Items.Clear();
                foreach (DataRow dr in dt1.Rows)
                {
                    // Error rows (id 0) are listed first, so failure messages appear at the top.
                    if (System.Convert.ToInt64(dr["id"]) == 0)
                    {
                        // Entry text has the form screen_name: text, which the action menus split
                        // on ':' to recover the user.
                        tweetText[tmpint] = dr["screen_name"] + ": " + dr["text"];
                        timeline2.Items.Add(new OpenNETCF.Windows.Forms.ListItem());
                        tmpint++;
                    }
                }
                foreach (DataRow dr in dt1.Rows)
                {
                    if (System.Convert.ToInt64(dr["id"]) != 0)
                    {
                        tweetText[tmpint] = dr["screen_name"] + ": " + dr["text"];
                        if (displayTimestamp == true)
                        {
                            string temp = dr["date"].ToString();
                            // The age is recomputed from the raw date string on every rebuild, so
                            // it reflects the moment of the redraw.
                            tweetText[tmpint] += " (" + GetRelativeDate(parseDate(temp)) + ")";
                        }
                        timeline2.Items.Add(new OpenNETCF.Windows.Forms.ListItem());
                        tmpint++;
                    }
                }

                timeline2.EndUpdate();
                // The alert fires on the first rebuild after a new reply or direct row was stored,
                // whichever view is shown.
                if (newTweetNotify == true)
                {
                    this.doAlert();
                    newTweetNotify = false;
                }

                Cursor.Current = Cursors.Default;

            }
            catch (System.InvalidOperationException exception)
            {
                // The exception is recorded in LastCommString instead of propagating.
                LastCommString = "InvalidOperationException in tweetUpdate" + exception;

            }
            catch (System.IndexOutOfRangeException exception)
            {
                // tweetText has 400 slots; writing past them lands here.
                LastCommString = "IndexOutOfRangeException in tweetUpdate, Restart Suggested" + exception;


            }


        }
        /// <summary>
        /// Plays the configured sound and lights LED 1 for new replies or direct messages, as the
        /// sound and vibrate settings allow.
        /// </summary>
        private void doAlert()
        {
            if(sound==true)
            {
                // Brings the WAV1: device to D0, full power, before playback.
                SetDevicePower("WAV1:",1,DevicePowerState.D0);
            }
            if (sound == true)
                {
                    string soundfile="";
                    if (soundpath.Length < 2)
                    {
                        // The default sound is Owl.wav in the directory of the running assembly's
                        // first module.
                        soundfile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\Owl.wav";
                    }
                    else
                    {
                        soundfile = soundpath;
                    }
                    // Asynchronous, so the UI thread does not wait for the sound to finish.
                    WCE_PlaySound(soundfile, IntPtr.Zero, (int) Flags.SND_FILENAME | (int) Flags.SND_ASYNC);
                }
            if (vibrate == true)
            {
                // vibTimer turns the LED off again after 500 ms.
                l.SetLedStatus(1, Led.LedState.On);
                vibTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Deletes every row with id 0 and commits, so an error row lasts only until the next fetch
        /// made while its view is current.
        /// </summary>
        private void clearErrors(ref DataTable dt1)
        {
            foreach (DataRow dr in dt1.Select())
            {
                if (System.Convert.ToInt64(dr["id"]) == 0)
                {
                    dr.Delete();
                }
            }
            dt1.AcceptChanges();
        }
		private void fetch_timelineOld(string urlIn)
		{
			string tmpAuthor = "";
			string tmpMessage = "";
			string tmpDate = "";
			
			DateTime dtDate = DateTime.Now;

			this.Text="Fetching Timeline";
            if (urlIn.Equals(""))
			{
                urlIn = "https://twitter.com/statuses/public_timeline.xml";

			}
			
			try
			{
                HttpWebRequest httpWebReq = WebRequest.Create(urlIn) as HttpWebRequest;
                httpWebReq.Credentials = new NetworkCredential(username, password);
                using (HttpWebResponse httpWebResponse = httpWebReq.GetResponse() as HttpWebResponse)
                {

                    StreamReader responseStreamReader = new StreamReader(httpWebResponse.GetResponseStream());
                   


                    XmlTextReader timelineXml = new XmlTextReader(responseStreamReader);
                    timelineXml.XmlResolver = null;

                    while (timelineXml.Read())
                    {
                        XmlNodeType nType = timelineXml.NodeType;
                        if (nType == XmlNodeType.Element)
                        {
                            switch (timelineXml.Name)
                            {

                                case "text":
                                    tmpMessage = timelineXml.ReadString();

                                    break;
                                case "recipient_screen_name":
                                case "sender_screen_name":
                                case "screen_name":
                                    if (timeline == 4 && timelineXml.Name.Equals("sender_screen_name"))
                                    {
                                        tmpAuthor = timelineXml.ReadString();
                                    }
                                    else if (timeline == 5 && timelineXml.Name.Equals("recipient_screen_name"))
                                    {
                                        tmpAuthor = timelineXml.ReadString();
                                    }
                                    else if (timeline != 4 && timeline != 5)
                                    {
                                        tmpAuthor = timelineXml.ReadString();
                                    }
                                    break;

                                case "created_at":
                                    tmpDate = timelineXml.ReadString();
                                    break;


                                case "status":
                                case "direct_message":
                                    if (!tmpAuthor.Equals(""))
                                    {
                                        tmpMessage = tmpMessage + " (" + GetRelativeDate(parseDate(tmpDate)) + ")";
                                        TimeSpan myspan = System.DateTime.Now.Subtract(dtDate);
                                        timeline2.Items.Add(tmpAuthor + ": " + tmpMessage);
                                        tmpAuthor = "";
                                    }
                                    break;



                                default:

                                    break;
                            }
                        }

                    }
                }
			}
			catch(System.Exception)
			{
				timeline2.Items.Add("Connection Error please retry soonish, or allow auto refresh to do its job");
			}
            resetTitle(netErr);
		}
		/// <summary>
		/// Stops and disposes the worker timer, stops refreshTimer, disposes the three tables and
		/// ends the application.
		/// </summary>
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
            lit.Enabled = false;
            lit.Dispose();
            refreshTimer.Enabled=false;
            dt.Dispose();
            ReplyTable.Dispose();
            DirectTable.Dispose();
            Application.Exit();
		}

		#endregion

		/// <summary>
		/// Manual refresh. It checks Merged, fetches all three feeds synchronously on the UI thread
		/// and rebuilds the list from dt. threadLock is held throughout, so a worker tick arriving
		/// meanwhile does nothing.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
            
            Cursor.Current = Cursors.WaitCursor;
            threadLock = true;
            timelineChecks(Friends);
            fetch_timeline(URLDirect);
            fetch_timeline(URLReplies);
            fetch_timeline(URLFriend);
            // dt is passed by ref, so the static field afterwards refers to the sorted, trimmed
            // copy.
            tweetUpdate(ref dt);
            
            Cursor.Current = Cursors.Default;
            // Marks the title if any of the three fetches left netErr set; the last fetch's value
            // is the one read.
            resetTitle(netErr);
            threadLock = false;
        }
        /// <summary>
        /// Checks one of the three view items and clears the other two. The parameter hides the
        /// static timeline field, which stays unchanged. Any other value leaves the checks as they
        /// were.
        /// </summary>
        private void timelineChecks(int timeline)
        {
            if (timeline == Friends)
            {
                menuItem12.Checked = true;
                menuItem14.Checked = false;
                menuItem15.Checked = false;
            }
            else if (timeline == Replies)
            {
                menuItem12.Checked = false;
                menuItem14.Checked = true;
                menuItem15.Checked = false;
            }
            else if (timeline == Direct)
            {
                menuItem12.Checked = false;
                menuItem14.Checked = false;
                menuItem15.Checked = true;
            }


        }
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
            
		}

		private void menuItem7_Click(object sender, System.EventArgs e)
		{
            int index = timeline2.SelectedIndex;
            if (index < 0) return;
			string rowText=tweetText[index];
            
            char[] separatechar = {':'};
			string[] stringsarray = null;
			stringsarray = rowText.Split(separatechar);
			mainForm = this;

            if (menuItem12.Checked)
            {
                // Reads the row at the list index from the checked view's table; the Direct view
                // sets no id.
                in_reply_to_status_id = dt.Rows[timeline2.SelectedIndex]["id"].ToString();
            }
            else if (menuItem14.Checked)
            {
                in_reply_to_status_id = ReplyTable.Rows[timeline2.SelectedIndex]["id"].ToString();
            }
            
			status tFac = new status();
			tFac.statusLabel.Text="Reply to user";
            tFac.statusText.Text = "@" + stringsarray[0] + " ";
			tFac.Show();
		}

		/// <summary>
		/// Opens a status form prefilled with D and the selected entry's screen name, for example D
		/// bob, and stores that name in dUser.
		/// </summary>
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
            int index = timeline2.SelectedIndex;
            if (index < 0) return;
            string rowText = tweetText[index];

            char[] separatechar = { ':' };
			string[] stringsarray = null;
			stringsarray = rowText.Split(separatechar);

		    dUser=stringsarray[0];
            mainForm = this;

			status tFac = new status();
            tFac.statusLabel.Text = "Direct to " + dUser;
            tFac.statusText.Text = "D " + dUser + " ";
            tFac.Show();
		}

		/// <summary>
		/// Opens the first link in the selected entry. With no selection or no http in the text,
		/// the indexing or Substring call throws and the empty catch ends the action silently.
		/// </summary>
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			int index= timeline2.SelectedIndex;
			int httpat=0;

            try
            {
                // The link runs from the first 'http' to the next space, so a trailing word after
                // the link is dropped.
                httpat = tweetText[index].IndexOf("http");
                string reqText = tweetText[index].Substring(httpat);
                char[] separatechar = { ' ' };
                string[] stringsarray = null;
                stringsarray = reqText.Split(separatechar);
                Process.Start(stringsarray[0], null);
            }
            catch
            {}
		}

		/// <summary>
		/// Opens the selected user's profile page in the default browser, built from the screen
		/// name before the first ':'.
		/// </summary>
		private void menuItem10_Click(object sender, System.EventArgs e)
		{
            int index = timeline2.SelectedIndex;
            if (index < 0) return;
            string rowText = tweetText[index];

            char[] separatechar = { ':' };
			string[] stringsarray = null;
			stringsarray = rowText.Split(separatechar);

			
			browLaunch("http://www.twitter.com/" + stringsarray[0]);

		}

        private void clearTimelineChecks()
        {
            menuItem12.Checked = false;
            menuItem14.Checked = false;
            menuItem15.Checked = false;
        }
        /// <summary>
        /// Switches to the merged view and rebuilds the list from dt without fetching; this is the
        /// only view switch that also sets timeline.
        /// </summary>
        private void menuItem12_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            timeline = Friends;
            timelineChecks(Friends);
            tweetUpdate(ref dt);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Shows stored replies without fetching; timeline keeps its value.
        /// </summary>
        private void menuItem14_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            timelineChecks(Replies);
            tweetUpdate(ref ReplyTable);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Shows stored direct messages without fetching; timeline keeps its value.
        /// </summary>
        private void menuItem15_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            timelineChecks(Direct);
            tweetUpdate(ref DirectTable);
            Cursor.Current = Cursors.Default;
        }

        private void menuItem16_Click(object sender, System.EventArgs e)
        {
            timeline = 5;
            clearTimelineChecks();
            this.timeline2.Items.Clear();
            fetch_timeline("https://twitter.com/direct_messages/sent.xml");
        }
        /// <summary>
        /// Prevent Sleep toggle: the check mark and timer2 change together.
        /// </summary>
        private void menuItem22_Click(object sender, System.EventArgs e)
        {
            if (menuItem22.Checked == true)
            {
                timer2.Enabled = false;
                menuItem22.Checked = false;
            }
            else
            {
                timer2.Enabled = true;
                menuItem22.Checked = true;
            }
        }
        private void timer2_Tick(object sender, System.EventArgs e)
        {
            // Repeated every 30 seconds while enabled.
            SetSystemPowerState(null, POWER_STATE_ON, 0);
        }
        /// <summary>
        /// Parses created_at text (day name, month name, day, time, numeric offset, year) with the
        /// invariant culture and converts it to UTC. For example, a time of 14:30:00 with offset
        /// +0100 gives 13:30 UTC. Any other layout throws FormatException.
        /// </summary>
        public DateTime parseDate(string dateIn)
        {
            return DateTime.ParseExact(dateIn, "ddd MMM dd HH:mm:ss zzzzz yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }
        /// <summary>
        /// Turns the age of a UTC time into short text, using the bands up to 60 seconds, 60
        /// minutes, 24 hours, and beyond. For example, 45 seconds gives 45secs ago, 90 seconds
        /// gives a min ago since Minutes is 1, 3 h 20 min gives 3hrs ago, and 30 hours gives a day
        /// ago. Each band shows one component, so 2 h 59 min reads 2hrs ago. A future time gives a
        /// negative delta and falls into the first band.
        /// </summary>
        private string GetRelativeDate(DateTime date)
        {
            DateTime now = DateTime.UtcNow;
            TimeSpan delta = now - date;
            if (delta <= TimeSpan.FromSeconds(60))
            {
                return delta.Seconds + "secs ago";
            }
            else if (delta <= TimeSpan.FromMinutes(60))
            {
                if (delta.Minutes > 1)
                {
                    return "" + delta.Minutes + "min ago";
                }
                else
                {
                    return "a min ago";

                }
            }
            else if (delta <= TimeSpan.FromHours(24))
            {
                if (delta.Hours > 1)
                {
                    return "" + delta.Hours + "hrs ago";
                }
                else
                {
                    return "1 hour ago";
                }
            }
            else
            {
                if (delta.Days > 1)
                {
                    return "" + delta.Days + "days ago";
                }
                else
                {
                    return "a day ago";

                }
            }
        }
        /// <summary>
        /// Sets the title to the prefix, @, and the local time, adding ! after @ on error; for
        /// example ceTwit@9:05 or ceTwit@!9:05. Only the minutes are padded to two digits.
        /// </summary>
        private void resetTitle(bool errState)
        {
            if (errState)
            {
                this.Text = title + "@!" + System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString().PadLeft(2, '0');
            }
            else
            {
                this.Text = title + "@" + System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString().PadLeft(2, '0');
            }
            // Clears netErr, so each error mark belongs to a single refresh.
            netErr = false;
        }

        /// <summary>
        /// Opens the first link of the selected entry through an external page service, passing the
        /// URL-encoded link as its q parameter. Missing links are skipped by the check below, and
        /// other failures are caught silently.
        /// </summary>
        private void menuItem23_Click(object sender, System.EventArgs e)
        {
            int index = timeline2.SelectedIndex;
            int httpat = 0;

            try
            {
                httpat = tweetText[index].IndexOf("http");
                if (httpat >= 0)
                {
                    string reqText = tweetText[index].Substring(httpat);
                    
                    char[] separatechar = { ' ' };
                    string[] stringsarray = null;
                    stringsarray = reqText.Split(separatechar);
                    
                    
                    browLaunch("http://www.skweezer.com/s.aspx?q=" + UrlEncode(stringsarray[0]));
                    
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the Follow form with followOperation 0 and the selected entry's screen name. The
        /// label and text box are set after Show, and a missing selection is swallowed by the
        /// catch.
        /// </summary>
        private void menuItem24_Click(object sender, System.EventArgs e)
        {
            mainForm = this;
            int index = timeline2.SelectedIndex;
            try
            {
                string rowText = tweetText[index];

                char[] separatechar = { ':' };
                string[] stringsarray = null;
                stringsarray = rowText.Split(separatechar);
                followOperation = 0;
                Follow tFac = new Follow();

                tFac.Show();
                tFac.label1.Text = "Stop following user?";
                tFac.textBox1.Text = stringsarray[0];
            }
            catch
            {}

        }

        /// <summary>
        /// Same as Stop Following, but with followOperation 1 and the follow prompt.
        /// </summary>
        private void menuItem25_Click(object sender, System.EventArgs e)
        {
            mainForm = this;
            int index = timeline2.SelectedIndex;
            try
            {
                string rowText = tweetText[index];

                char[] separatechar = { ':' };
                string[] stringsarray = null;
                stringsarray = rowText.Split(separatechar);
                followOperation = 1;
                Follow tFac = new Follow();

                tFac.Show();
                tFac.label1.Text = "Start following user?";
                tFac.textBox1.Text = stringsarray[0];
            }
            catch
            { }
        }

        /// <summary>
        /// Clearing the selection makes itemList_DrawItem paint that entry with its normal
        /// background again.
        /// </summary>
        private void menuItem26_Click(object sender, System.EventArgs e)
        {
            this.timeline2.SelectedIndex = -1;
        }

        /// <summary>
        /// Opens the about page in the browser with the version string appended.
        /// </summary>
        private void menuItem27_Click(object sender, System.EventArgs e)
        {
            browLaunch("http://www.appvendor.example/about.php?ver=" + version);
        }

        /// <summary>
        /// Left and Right page through the list by the number of entries that fit in the form
        /// height, and Return opens the Zoom form for the selection. For example, with a height of
        /// 180 and entries of 60, a page is 3 entries.
        /// </summary>
        private void ceTwit_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // Left moves up a page when more than a page sits above the selection, and
                    // otherwise jumps to the first entry. For example, index 5 moves to 2, and
                    // index 3 moves to 0.
                    if (timeline2.SelectedIndex > (this.Height / timeline2.ItemHeight))
                    {
                        timeline2.SelectedIndex = timeline2.SelectedIndex - (this.Height / timeline2.ItemHeight);
                    }
                    else
                    {
                        timeline2.SelectedIndex = 0;
                    }
                    timeline2.EnsureVisible(timeline2.SelectedIndex);
                    break;
                case Keys.Right:
                    // Right moves down a page only when at least a full page remains below. For
                    // example, with 20 entries and a page of 3, index 16 moves to 19 while index
                    // 17 stays.
                    if (timeline2.SelectedIndex < (timeline2.Items.Count - this.Height / timeline2.ItemHeight))
                    {
                        timeline2.SelectedIndex = timeline2.SelectedIndex + (this.Height / timeline2.ItemHeight);
                    }
                    timeline2.EnsureVisible(timeline2.SelectedIndex);
                    break;
                case Keys.Return:
                    // Any selected index opens the Zoom form, with mainForm set first.
                    if ((timeline2.SelectedIndex >= 0) && (timeline2.SelectedIndex <= timeline2.Items.Count))
                    {
                        mainForm = this;
                        Zoom FormZoom = new Zoom();
                        FormZoom.Show();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the status form for a new update. threadLock is set here and this handler never
        /// clears it, so worker ticks are skipped until something else does.
        /// </summary>
        private void menuItem29_Click(object sender, System.EventArgs e)
        {
            mainForm = this;
            threadLock = true;
            status tFac = new status();
            tFac.statusLabel.Text = "Update your status";
            tFac.Show();
        }

        /// <summary>
        /// Opens the picture form, setting threadLock the same way as the status handler.
        /// </summary>
        private void menuItem28_Click(object sender, System.EventArgs e)
        {
            mainForm = this;
            threadLock = true;
            twitPic tFac = new twitPic();
            tFac.Show();

        }
        public static string UrlEncode(string instring)
        {

            // Form-encodes the text with HttpUtility, so spaces become + and reserved characters
            // become %XX escapes.
            return HttpUtility.UrlEncode(instring);
        }
        /// <summary>
        /// Starts the browser with the URL as its argument, or returns without doing anything if
        /// HKCR http\Shell\Open is missing. The executable path comes from getDefaultBrowser, and
        /// UseShellExecute is false so that path is run directly.
        /// </summary>
        public void browLaunch(string url)
        {

            RegistryKey runCmd = Registry.ClassesRoot.OpenSubKey(@"http\Shell\Open");
            if (runCmd == null) return;

            using (runCmd)
            {
                string cmd = getDefaultBrowser();

                ProcessStartInfo info = new ProcessStartInfo(cmd, url);
                info.UseShellExecute = false;
                Process.Start(info);

            }
        }
        /// <summary>
        /// Reads the default http open command, lowercases it, removes quotes and cuts it after the
        /// last .exe. For example, "\windows\iexplore.exe" %1 becomes \windows\iexplore.exe %1 and
        /// then \windows\iexplore.exe. A missing key leaves key null, so GetValue throws and the
        /// exception reaches browLaunch's caller.
        /// </summary>
        private string getDefaultBrowser()
        {
            string browser = string.Empty;
            RegistryKey key = null;
            try
            {
                key = Registry.ClassesRoot.OpenSubKey("HTTP\\shell\\open\\command", false);
                browser = key.GetValue(null).ToString().ToLower().Replace("\"", "");
                if (!browser.EndsWith("exe"))
                {
                    // Runs only when arguments follow the path; a command that already ends in exe
                    // is returned as is.
                    browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);
                }
            }
            finally
            {
                if (key != null) key.Close();
            }

            return browser;
        }

        private void menuItem6_Click(object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// Paints one list entry. It picks a background from the selection, the direct type, a
        /// mention of the user or the row's parity, draws the avatar or stock image with pink
        /// treated as transparent, outlines favorites, and then writes tweetText for the index in
        /// the font matching fontSize. Row data comes from the table of the checked view at the
        /// same index as the entry.
        /// </summary>
        private void itemList_DrawItem(object sender, OpenNETCF.Windows.Forms.DrawItemEventArgs e)
        {
            // Get the rectangle into which we're going to draw the detail text
            Rectangle detailRect = e.Bounds;

            Boolean favorited = false;
            Boolean iWasDirected = false;

            Color evenColor = Color.FromArgb(evenR, evenG, evenB);
            Color oddColor = Color.FromArgb(oddR, oddG, oddB);
            Color replyColor = Color.FromArgb(replyR, replyG, replyB);
            Color directColor = Color.FromArgb(directR, directG, directB);
            
            int imageHeight = 48;
            int imageWidth = 48;
            if (e.Index < timeline2.Items.Count)
            {
                // Without an account no table rows are read and nothing is painted.
                if (username.Equals("") || password.Equals(""))
                {
                    //no account name, ignore
                }
                else
                {
                    // Favorite flags are read only in the Merged and Replies views.
                    if (menuItem12.Checked)
                    {
                        if ((bool)dt.Rows[e.Index]["favorited"] == true)//favorites
                        {
                            favorited = true;

                        }
                    }
                    else if (menuItem14.Checked)
                    {
                        if ((bool)ReplyTable.Rows[e.Index]["favorited"] == true)
                        {
                            favorited = true;
                        }
                    }


                    // In Merged, rows of the Direct type get the direct colour; in the Direct view
                    // every row does.
                    if (menuItem12.Checked)
                    {
                        if ((int)dt.Rows[e.Index]["type"] == Direct)
                        {
                            iWasDirected = true;
                        }
                    }
                    else if (menuItem15.Checked)
                    {
                        iWasDirected = true;
                    }

                    // The order of precedence is: selected entries are white, then direct rows,
                    // then any text mentioning @username after its first character, then
                    // alternating even and odd colours with a black outline.
                    if (this.timeline2.SelectedIndex == e.Index)
                    {
                        e.Graphics.Clip = new Region(detailRect);
                        e.DrawBackground(System.Drawing.Color.White);
                    }
                    else if (iWasDirected == true)
                    {
                        e.DrawBackground(directColor);
                    }
                    else if (tweetText[e.Index].IndexOf("@" + username) > 0)
                    {
                        e.Graphics.Clip = new Region(detailRect);
                        e.DrawBackground(replyColor);
                    }
                    else
                    {
                        // Erase the background of the item
                        // To prevent display artifacts, restrict painting to    
                        // the detailRect rectangle
                        e.Graphics.Clip = new Region(detailRect);
                        e.Graphics.DrawRectangle(m_blackPen, detailRect);
                        // Even indices such as 0 and 2 get the even colour, odd ones the odd
                        // colour.
                        if ((e.Index % 2) == 0)
                            e.DrawBackground(evenColor);
                        else
                        {
                            e.DrawBackground(oddColor);
                        }
                    }
                   
                    // Stock image 1 is used when the cached avatar file cannot be opened or no
                    // view is checked.
                    Image iconImage=stockImagelist.Images[1];
                    Image stockImage = iconImage;

                    try
                    {

                        if (menuItem12.Checked)
                        {
                            string path = (string)dt.Rows[e.Index]["image"];

                            // Uses the same base-name rule as download_avatar, so avatarFile
                            // yields the path the download wrote.
                            path = path.Substring(path.LastIndexOf("/") + 1);
                            iconImage = new Bitmap(avatarFile(dt.Rows[e.Index]["screen_name"].ToString(), path));
                        }
                        else if (menuItem14.Checked)
                        {
                            string path = (string)ReplyTable.Rows[e.Index]["image"];
                            path = path.Substring(path.LastIndexOf("/") + 1);

                            iconImage = new Bitmap(avatarFile(ReplyTable.Rows[e.Index]["screen_name"].ToString(), path));
                        }
                        else if (menuItem15.Checked)
                        {
                            string path = (string)DirectTable.Rows[e.Index]["image"];
                            path = path.Substring(path.LastIndexOf("/") + 1);

                            iconImage = new Bitmap(avatarFile(DirectTable.Rows[e.Index]["screen_name"].ToString(), path));
                        }

                    }
                    catch
                    {
                        iconImage = stockImagelist.Images[1];
                    }

                    imageHeight = iconImage.Height;
                    imageWidth = iconImage.Width;

                    // With avatars off, the image area shrinks to 4 by 4, so only that corner of
                    // the icon is drawn and the text starts at x 8.
                    if (avatars == false)
                    {
                        imageHeight = 4;
                        imageWidth = 4;
                    }
                   
                    

                    // Pink pixels are keyed out, so they are left undrawn.
                    ImageAttributes ia = new ImageAttributes();
                    Color key1 = Color.Pink;
                    ia.SetColorKey(key1, key1);

                    if (favorited == true)
                    {
                        // The favorite outline is imageWidth+2 by imageHeight+2 at the entry's
                        // top-left corner, around the image drawn 2 pixels in.
                        e.Graphics.DrawRectangle(m_redPen,
                        new Rectangle(detailRect.Left , detailRect.Top, imageWidth + 2, imageHeight + 2));
                    }
                    
                    Rectangle destRect = new Rectangle(detailRect.Left+2, detailRect.Top+2, imageWidth, imageHeight);

                    e.Graphics.DrawImage(
                        iconImage,
                        destRect,
                        // The source rectangle
                        0,
                        0,
                        imageWidth,

                        imageHeight,


                        System.Drawing.GraphicsUnit.Pixel, ia
                        );
                    // An avatar is read from its file for this paint alone.
                    if (iconImage != stockImage) iconImage.Dispose();


                        // Text starts 4 pixels right of the image width; with a 48-pixel avatar
                        // that is x 52.
                        Rectangle titleRect = new Rectangle(imageWidth+4, detailRect.Top, detailRect.Right-imageWidth-5, detailRect.Bottom);

                       
                        // Only sizes 7, 8 and 9 draw any text.
                        if (fontSize == 7)
                        {
                            e.Graphics.DrawString(
                            tweetText[e.Index],
                            m_itemTitleFont7,
                            m_itemTitleBrush,
                            titleRect);
                        }
                        else if (fontSize == 8)
                        {
                            e.Graphics.DrawString(
                            tweetText[e.Index],
                            m_itemTitleFont8,
                            m_itemTitleBrush,
                            titleRect);
                        }
                        else if (fontSize == 9)
                        {
                            e.Graphics.DrawString(
                            tweetText[e.Index],
                            m_itemTitleFont9,
                            m_itemTitleBrush,
                            titleRect);
                        }

                        // Removes the clip regions set above before the next entry is painted.
                        e.Graphics.ResetClip();
                }//if username != ""            
            }// end if

        }

        /// <summary>
        /// Clears the selection and scrolls the list back to its first entry.
        /// </summary>
        private void menuItem32_Click(object sender, System.EventArgs e)
        {
            this.timeline2.SelectedIndex = -1;
            this.timeline2.EnsureVisible(0);
        }

        /// <summary>
        /// Toggles auto-refresh. The timing is rebuilt on every click before toggling, so a changed
        /// refreshtime takes effect the next time it is switched on. For example, a refreshtime of
        /// 5 fires five minutes later and then every five minutes.
        /// </summary>
        private void menuItem17_Click(object sender, System.EventArgs e)
        {
            lit.Enabled = false;
            lit.FirstEventTime = DateTime.Now.AddMinutes(refreshtime);
            lit.Interval = new TimeSpan(0, refreshtime, 0);
            lit.OneShot = false;
            if (menuItem17.Checked == true)
            {
                lit.Enabled = false;
                menuItem17.Checked = false;
            }
            else
            {
                lit.Enabled = true;
                menuItem17.Checked = true;
            }
        }

        /// <summary>
        /// Last step of the worker-driven refresh. It switches itself off, rebuilds the list from
        /// the checked view's table, updates the title and releases threadLock so the next lit tick
        /// can work.
        /// </summary>
        private void refreshTimer_Tick(object sender, System.EventArgs e)
        {
            threadLock = true;
            refreshTimer.Enabled = false;
            if (menuItem12.Checked)
            {
                tweetUpdate(ref dt);
            }
            else if (menuItem14.Checked)
            {
                tweetUpdate(ref ReplyTable);
            }
            else if (menuItem15.Checked)
            {
                tweetUpdate(ref DirectTable);
            }

            resetTitle(netErr);
            threadLock = false;
        }

        /// <summary>
        /// Disables itself, then on the first run fetches all three feeds and, if configured,
        /// starts auto-refresh. It rebuilds the list from the checked view's table in either case.
        /// </summary>
        private void loadTimer_Tick(object sender, System.EventArgs e)
        {
            loadTimer.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            if (firstrun == true)
            {
                fetch_timeline(URLDirect);
                fetch_timeline(URLReplies);
                fetch_timeline(URLFriend);
            }

            // Auto-refresh at startup uses the same timing as the Auto Refresh item and ticks its
            // check mark so litControl can later re-enable it.
            if (autoRefreshStart == true && firstrun == true)
            {
                lit.FirstEventTime = DateTime.Now.AddMinutes(refreshtime);
                lit.Interval = new TimeSpan(0, refreshtime, 0);
                lit.OneShot = false;
                lit.Enabled = true;
                menuItem17.Checked = true;
            }
            // Cleared after the first pass, so a later tick only rebuilds the list.
            firstrun = false;
            if (menuItem12.Checked)
            {
                tweetUpdate(ref dt);
            }
            else if (menuItem14.Checked)
            {
                tweetUpdate(ref ReplyTable);
            }
            else if (menuItem15.Checked)
            {
                tweetUpdate(ref DirectTable);
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Opens the LastComm form with mainForm pointing at this window.
        /// </summary>
        private void menuLastComm_Click(object sender, System.EventArgs e)
        {
            mainForm = this;
            LastComm tFac = new LastComm();
            tFac.Show();
        }

        /// <summary>
        /// Single-shot: it disables itself before switching the LED off.
        /// </summary>
        private void vibTimer_Tick(object sender, System.EventArgs e)
        {
            vibTimer.Enabled = false;
            l.SetLedStatus(1, Led.LedState.Off);
        }

        /// <summary>
        /// Opens the pingfm form and sets threadLock, which this handler does not clear.
        /// </summary>
        private void menuItem13_Click(object sender, System.EventArgs e)
        {
            mainForm = this;
            threadLock = true;

            pingfm tFac = new pingfm();
            tFac.Show();

            
        }

        private void menuItem16_Click_1(object sender, System.EventArgs e)
        {
            int index = this.timeline2.SelectedIndex;
            if (index >= 0)
            {
                mainForm = this;
                status tFac = new status();

                tFac.statusLabel.Text = "RT";
                tFac.statusText.Text = "RT @" + tweetText[this.timeline2.SelectedIndex];
                tFac.Show();
            }
        }

        /// <summary>
        /// Fetches the friends feed with the larger item count into dt and rebuilds the list from
        /// dt while holding threadLock.
        /// </summary>
        private void menuItem18_Click(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            threadLock = true;
            fetch_timeline(URLFriend200);
            tweetUpdate(ref dt);
            threadLock = false;
            Cursor.Current = Cursors.Default;
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer's component container only when called from Dispose rather
			// than from finalization.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ceTwit));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem32 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem23 = new System.Windows.Forms.MenuItem();
            this.menuItem24 = new System.Windows.Forms.MenuItem();
            this.menuItem25 = new System.Windows.Forms.MenuItem();
            this.menuItem26 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.menuItem30 = new System.Windows.Forms.MenuItem();
            this.menuItem22 = new System.Windows.Forms.MenuItem();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem27 = new System.Windows.Forms.MenuItem();
            this.menuLastComm = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem29 = new System.Windows.Forms.MenuItem();
            this.menuItem28 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.timeline2 = new OpenNETCF.Windows.Forms.ListBox2();
            this.loadTimer = new System.Windows.Forms.Timer();
            this.timer2 = new System.Windows.Forms.Timer();
            this.imageList1 = new System.Windows.Forms.ImageList();
            this.stockImagelist = new System.Windows.Forms.ImageList();
            this.refreshTimer = new System.Windows.Forms.Timer();
            this.vibTimer = new System.Windows.Forms.Timer();
            this.menuItem18 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem5);
            // 
            // menuItem1
            // 
            this.menuItem1.MenuItems.Add(this.menuItem2);
            this.menuItem1.MenuItems.Add(this.menuItem32);
            this.menuItem1.MenuItems.Add(this.menuItem6);
            this.menuItem1.MenuItems.Add(this.menuItem11);
            this.menuItem1.MenuItems.Add(this.menuItem30);
            this.menuItem1.MenuItems.Add(this.menuItem4);
            this.menuItem1.Text = "Menu";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Refresh";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem32
            // 
            this.menuItem32.Text = "Jump to top";
            this.menuItem32.Click += new System.EventHandler(this.menuItem32_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.MenuItems.Add(this.menuItem7);
            this.menuItem6.MenuItems.Add(this.menuItem8);
            this.menuItem6.MenuItems.Add(this.menuItem9);
            this.menuItem6.MenuItems.Add(this.menuItem16);
            this.menuItem6.MenuItems.Add(this.menuItem10);
            this.menuItem6.MenuItems.Add(this.menuItem23);
            this.menuItem6.MenuItems.Add(this.menuItem24);
            this.menuItem6.MenuItems.Add(this.menuItem25);
            this.menuItem6.MenuItems.Add(this.menuItem26);
            this.menuItem6.Text = "Action";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Text = "Reply";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "Direct Message";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Text = "Open Link";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // menuItem16
            // 
            this.menuItem16.Text = "Retweet";
            this.menuItem16.Click += new System.EventHandler(this.menuItem16_Click_1);
            // 
            // menuItem10
            // 
            this.menuItem10.Text = "Open Profile";
            this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
            // 
            // menuItem23
            // 
            this.menuItem23.Text = "Open Link w/skweezer";
            this.menuItem23.Click += new System.EventHandler(this.menuItem23_Click);
            // 
            // menuItem24
            // 
            this.menuItem24.Text = "Stop Following";
            this.menuItem24.Click += new System.EventHandler(this.menuItem24_Click);
            // 
            // menuItem25
            // 
            this.menuItem25.Text = "Follow";
            this.menuItem25.Click += new System.EventHandler(this.menuItem25_Click);
            // 
            // menuItem26
            // 
            this.menuItem26.Text = "Clear Selection";
            this.menuItem26.Click += new System.EventHandler(this.menuItem26_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.MenuItems.Add(this.menuItem12);
            this.menuItem11.MenuItems.Add(this.menuItem14);
            this.menuItem11.MenuItems.Add(this.menuItem15);
            this.menuItem11.MenuItems.Add(this.menuItem18);
            this.menuItem11.Text = "timeline";
            // 
            // menuItem12
            // 
            this.menuItem12.Checked = true;
            this.menuItem12.Text = "Merged";
            this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            // 
            // menuItem14
            // 
            this.menuItem14.Text = "Replies";
            this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
            // 
            // menuItem15
            // 
            this.menuItem15.Text = "Direct";
            this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
            // 
            // menuItem30
            // 
            this.menuItem30.MenuItems.Add(this.menuItem22);
            this.menuItem30.MenuItems.Add(this.menuItem17);
            this.menuItem30.MenuItems.Add(this.menuItem3);
            this.menuItem30.MenuItems.Add(this.menuItem27);
            this.menuItem30.MenuItems.Add(this.menuLastComm);
            this.menuItem30.Text = "Settings";
            // 
            // menuItem22
            // 
            this.menuItem22.Text = "Prevent Sleep";
            this.menuItem22.Click += new System.EventHandler(this.menuItem22_Click);
            // 
            // menuItem17
            // 
            this.menuItem17.Text = "Auto Refresh";
            this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Account";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem27
            // 
            this.menuItem27.Text = "About/Update";
            this.menuItem27.Click += new System.EventHandler(this.menuItem27_Click);
            // 
            // menuLastComm
            // 
            this.menuLastComm.Text = "LastComm";
            this.menuLastComm.Click += new System.EventHandler(this.menuLastComm_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Exit";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.MenuItems.Add(this.menuItem29);
            this.menuItem5.MenuItems.Add(this.menuItem28);
            this.menuItem5.MenuItems.Add(this.menuItem13);
            this.menuItem5.Text = "Status";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // menuItem29
            // 
            this.menuItem29.Text = "Twitter";
            this.menuItem29.Click += new System.EventHandler(this.menuItem29_Click);
            // 
            // menuItem28
            // 
            this.menuItem28.Text = "Twitpic";
            this.menuItem28.Click += new System.EventHandler(this.menuItem28_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Text = "Ping.fm";
            this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
            // 
            // timeline2
            // 
            this.timeline2.BackgroundImage = null;
            this.timeline2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.timeline2.Font = new System.Drawing.Font("Segoe Condensed", 8F, System.Drawing.FontStyle.Regular);
            this.timeline2.ItemHeight = 60;
            this.timeline2.Location = new System.Drawing.Point(0, 0);
            this.timeline2.Name = "timeline2";
            this.timeline2.ShowLines = true;
            this.timeline2.ShowScrollbar = true;
            this.timeline2.Size = new System.Drawing.Size(176, 180);
            this.timeline2.TabIndex = 0;
            this.timeline2.Text = "Loading...";
            this.timeline2.WrapText = true;
            // 
            // loadTimer
            // 
            this.loadTimer.Interval = 300;
            this.loadTimer.Tick += new System.EventHandler(this.loadTimer_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 30000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(48, 48);
            // 
            // stockImagelist
            // 
            this.stockImagelist.ImageSize = new System.Drawing.Size(48, 48);
            this.stockImagelist.Images.Clear();
            this.stockImagelist.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.stockImagelist.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.stockImagelist.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 1000;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            // 
            // vibTimer
            // 
            this.vibTimer.Interval = 500;
            this.vibTimer.Tick += new System.EventHandler(this.vibTimer_Tick);
            // 
            // menuItem18
            // 
            this.menuItem18.Text = "Load 200 Merged";
            this.menuItem18.Click += new System.EventHandler(this.menuItem18_Click);
            // 
            // ceTwit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.timeline2);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "ceTwit";
            this.Text = "ceTwit";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ceTwit_KeyDown);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }
        #endregion
	}
}
