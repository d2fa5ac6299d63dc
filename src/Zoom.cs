/*
 * Shows one entry of the main form's timeline full-screen: the author, the text, the cached
 * avatar, and optionally a twitpic thumbnail or the status it replies to. Everything follows the
 * main form's timeline2 selection. The constructor and the Up/Down handler read ceTwit.tweetText
 * at SelectedIndex, split it at the first colon, and call doPopupPic. The menu handlers index
 * shownTable with the same index. State is shared through ceTwit's static members, and leaving the
 * form clears ceTwit.threadLock, re-enables timeline2 and shows the main form again. Network
 * lookups run synchronously on the UI thread under a wait cursor.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using OpenNETCF.Windows.Forms;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.Web;

namespace ceTwit_sp
{
    public class Zoom : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        public System.Windows.Forms.Label tweet;
        public System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.VScrollBar vScrollBar1;
        private System.Windows.Forms.Label screenNameText;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.PictureBox twitPicBox1;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.Label replyStatus;

        /// <summary>
        /// Requires timeline2 to have a selection whose tweetText entry contains a colon. A
        /// SelectedIndex of -1 fails the array index, and a missing colon makes Substring(0, -1)
        /// throw.
        /// </summary>
        public Zoom()
        {
            InitializeComponent();
            vScrollBar1.Height = Height;
            // The scroll bar only marks the position in the list. With 20 items and the sixth
            // selected, Maximum is 20 and Value is 5; the arrow-key handler keeps Value in step
            // afterwards.
            vScrollBar1.Maximum = ceTwit.mainForm.timeline2.Items.Count;
            vScrollBar1.Value = ceTwit.mainForm.timeline2.SelectedIndex;
            tweet.Width = this.Width - 30;
            tweet.Height = this.Height - 54;
            // replyStatus is given the same size as tweet so the replied-to status takes over the
            // text area when shown.
            replyStatus.Width = this.Width - 30;
            replyStatus.Height = this.Height - 54;
            // Splits at the first colon only. For "bob: hi: there", screenNameText gets "bob" and
            // tweet gets " hi: there", keeping the leading space because +1 skips just the colon.
            screenNameText.Text = ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].Substring(0, ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].IndexOf(":"));
            tweet.Text = ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].Substring(ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].IndexOf(":") + 1);
            doPopupPic();
            // 75 is half of the box's designed 150-pixel size, so the box is centred on the point
            // ((Width-30)/2, (Height-54)/2).
            twitPicBox1.Location = new Point((Width - 30) / 2 - 75, (Height - 54) / 2 - 75);
        }

        /// <summary>
        /// Fetches one status by id as XML with Basic credentials and returns "screen_name: text".
        /// The raw body, or an error message, is left in ceTwit.LastCommString for the caller to
        /// inspect.
        /// </summary>
        private string fetchSingleTweet(string statusID)
        {
            String screenName = "";
            String text = "";
            string statusCode = "";
            // Cleared first so that afterwards it holds only this call's response or this call's
            // error.
            ceTwit.LastCommString = "";
            string url = @"https://twitter.com/statuses/show/" + statusID + ".xml";
            // This is a process-wide ServicePointManager setting, so it also applies to every
            // later request the program makes.
            ServicePointManager.Expect100Continue = false; //fix for 417 errors
            try
            {
                HttpWebRequest httpRequest = System.Net.WebRequest.Create(url) as HttpWebRequest;
                // Give the HttpWebRequest the credentials
                CredentialCache cc = new CredentialCache();
                cc.Add(
                  new Uri(url),
                  "Basic",
                  new NetworkCredential(ceTwit.username, ceTwit.password));
                httpRequest.Credentials = cc;
                // Timeout is in milliseconds (10 seconds). A timeout makes GetResponse throw,
                // which lands in the catch below.
                httpRequest.Timeout = 10000;
                httpRequest.PreAuthenticate = true;
                using (HttpWebResponse httpResponse = httpRequest.GetResponse() as HttpWebResponse)
                {

                    StreamReader sr = new StreamReader(httpResponse.GetResponseStream());
                    statusCode = httpResponse.StatusCode.ToString();
                    ceTwit.LastCommString = sr.ReadToEnd();
                    // Done before parsing, so the returned text also carries \r\n line breaks.
                    ceTwit.LastCommString = ceTwit.LastCommString.Replace("\n", "\r\n"); //make the string compatible with ce gui, twitter uses just \n
                    byte[] tempData = System.Text.Encoding.UTF8.GetBytes(ceTwit.LastCommString);
                    MemoryStream stream = new MemoryStream(tempData);
                    XmlTextReader reader = new XmlTextReader(stream);
                    while (reader.Read())
                    {
                        XmlNodeType nType = reader.NodeType;
                        if (nType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case ("text"):
                                    // The XML reader already undoes one level of escaping.
                                    // HtmlDecode undoes a second, so "&amp;lt;3" in the XML
                                    // becomes "&lt;3" from ReadString and "<3" here.
                                    text = HttpUtility.HtmlDecode(reader.ReadString());
                                    break;
                                // Each matching element overwrites the variable, so if the XML
                                // holds several elements of one name, the last one read is kept.
                                case ("screen_name"):
                                    screenName = reader.ReadString();
                                    break;
                            }
                        }
                    }
                    // These closes run only when parsing succeeds; the using block still disposes
                    // the response if it throws.
                    sr.Close();
                    stream.Close();
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // With Debug on, the exception text is appended to whatever body was already read.
                // Otherwise the body is replaced by a message plus the status code, which is still
                // empty if the failure came before a response.
                if (ceTwit.Debug)
                {
                    ceTwit.LastCommString += "Error:"+ex;
                }
                else
                {
                    ceTwit.LastCommString = "A network error occured, the twitter API is likely broken or offline ";
                    ceTwit.LastCommString += statusCode;
                }
            }
            // On failure before any element is read, both parts are empty and the result is ": ".
            return screenName + ": " + text;
        }
        /// <summary>
        /// The table the main list shows: the checked timeline's, the merged one when none is
        /// checked. Its row index is the list's index.
        /// </summary>
        private static DataTable shownTable
        {
            // If both menuItem14 and menuItem15 are checked, ReplyTable wins because it is tested
            // first.
            get { return ceTwit.mainForm.menuItem14.Checked ? ceTwit.ReplyTable : ceTwit.mainForm.menuItem15.Checked ? ceTwit.DirectTable : ceTwit.dt; }
        }

        /// <summary>
        /// Loads the cached avatar for the selected row. The row index is the timeline index,
        /// applied to whichever table the checked menu item selects. If no item is checked, or
        /// avatars are off, the previous image stays; a row whose avatar is not cached shows none.
        /// </summary>
        private void doPopupPic()
        {
            if (ceTwit.avatars)
            {
                int which = ceTwit.mainForm.timeline2.SelectedIndex;
                // Rows whose screen_name is "Error" return here and keep the previous avatar.
                if(shownTable.Rows[which]["screen_name"].ToString() == "Error")
                    return;
                // Captured before the replacement so it can be disposed once a different image is
                // shown.
                Image previous = pictureBox1.Image;
                try
                {
                    if (ceTwit.mainForm.menuItem12.Checked)
                    {

                        string fullimage = (string)ceTwit.dt.Rows[which]["image"];
                        // The cached file name is the screen name, a dash, and the part of the
                        // image field after the last '/'. For screen name bob and field
                        // "a/b/pic.png" the file is cacheDir\avatars\bob-pic.png. With no '/',
                        // LastIndexOf gives -1 and the whole field is used.
                        string image = fullimage.Substring(fullimage.LastIndexOf("/") + 1);
                        // The Bitmap constructor throws when the file is missing, and a DBNull
                        // image field makes the string cast throw. Both end in the catch below.
                        pictureBox1.Image = new Bitmap(ceTwit.cacheDir + "\\avatars\\" +
                            ceTwit.dt.Rows[which]["screen_name"] + "-" + image);
                    }
                    else if (ceTwit.mainForm.menuItem14.Checked)
                    {
                        string fullimage = (string)ceTwit.ReplyTable.Rows[which]["image"];
                        string image = fullimage.Substring(fullimage.LastIndexOf("/") + 1);
                        pictureBox1.Image = new Bitmap(ceTwit.cacheDir + "\\avatars\\" +
                            ceTwit.ReplyTable.Rows[which]["screen_name"] + "-" + image);
                    }
                    else if (ceTwit.mainForm.menuItem15.Checked)
                    {
                        string fullimage = (string)ceTwit.DirectTable.Rows[which]["image"];
                        string image = fullimage.Substring(fullimage.LastIndexOf("/") + 1);
                        pictureBox1.Image = new Bitmap(ceTwit.cacheDir + "\\avatars\\" +
                            ceTwit.DirectTable.Rows[which]["screen_name"] + "-" + image);
                    }
                }
                catch (Exception)
                {
                    // No cached avatar for this row (its download failed).
                    pictureBox1.Image = null;
                }
                // The previous row's avatar is released once it is no longer shown.
                if (previous != null && previous != pictureBox1.Image)
                    previous.Dispose();
            }
        }

        /// <summary>
        /// Close: drops the twitpic thumbnail, releases ceTwit.threadLock and scrolls the main list
        /// to the entry last viewed here before handing control back.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)
        {
            twitPicBox1.Visible = false;
            twitPicBox1.Image = null;
            ceTwit.threadLock = false;
            ceTwit.mainForm.timeline2.EnsureVisible(ceTwit.mainForm.timeline2.SelectedIndex);
            ceTwit.mainForm.timeline2.Enabled = true;
            ceTwit.mainForm.Show();
            this.Close();
        }


        /// <summary>
        /// Reaches the form before the focused control because KeyPreview is set. Any key hides
        /// replyStatus, so a shown reply never stays on screen for a different entry.
        /// </summary>
        private void Zoom_KeyDown(object sender, KeyEventArgs e)
        {
            replyStatus.Visible = false;
            if (e.KeyCode == Keys.Up)
            {
                // At index 0 Up does nothing; the matching Down branch stops at Items.Count - 1.
                if (ceTwit.mainForm.timeline2.SelectedIndex > 0)
                {
                    // SelectedIndex is changed first because the labels, the avatar and the scroll
                    // bar are all read from it. Moving it also moves the main list's selection to
                    // the entry viewed here.
                    ceTwit.mainForm.timeline2.SelectedIndex = ceTwit.mainForm.timeline2.SelectedIndex - 1;
                    screenNameText.Text = ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].Substring(0, ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].IndexOf(":"));
                    tweet.Text = ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].Substring(ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].IndexOf(":") + 1);
                    doPopupPic();
                    vScrollBar1.Value = ceTwit.mainForm.timeline2.SelectedIndex;
                    this.Focus();
                }

            }
            if (e.KeyCode == Keys.Down)
            {
                if (ceTwit.mainForm.timeline2.SelectedIndex < ceTwit.mainForm.timeline2.Items.Count - 1)
                {
                    ceTwit.mainForm.timeline2.SelectedIndex = ceTwit.mainForm.timeline2.SelectedIndex + 1;
                    screenNameText.Text = ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].Substring(0, ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].IndexOf(":"));
                    tweet.Text = ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].Substring(ceTwit.tweetText[ceTwit.mainForm.timeline2.SelectedIndex].IndexOf(":") + 1);
                    doPopupPic();
                    vScrollBar1.Value = ceTwit.mainForm.timeline2.SelectedIndex;
                    this.Focus();
                }
            }
            // Return leaves the form like Close, but it does not clear the thumbnail or call
            // EnsureVisible.
            if (e.KeyCode == Keys.Return)
            {
                ceTwit.threadLock = false;
                ceTwit.mainForm.timeline2.Enabled = true;
                ceTwit.mainForm.Show();
                this.Close();
            }
        }

        // The arrow keys go to Zoom_KeyDown; none of them moves the focus to the scroll bar, which
        // would then take the arrows itself and move its thumb out of step with the list.
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool arrow = keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right;
            return !arrow && base.ProcessDialogKey(keyData);
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }

        private void tweet_ParentChanged(object sender, EventArgs e)
        {

        }

        private void twitPicBox1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Toggles the twitpic thumbnail. A second press, or text without a twitpic link, hides the
        /// box and drops its image.
        /// </summary>
        private void menuItem3_Click(object sender, EventArgs e)
        {
            if (twitPicBox1.Visible || tweet.Text.IndexOf("http://twitpic.com") == -1)
            {
                twitPicBox1.Visible = false;
                twitPicBox1.Image = null;
                return;
            }
            // The box becomes visible before the download starts; it is hidden again if loading
            // fails.
            twitPicBox1.Visible = true;
            string thumbnailUrl;

            int x = tweet.Text.IndexOf("http://twitpic.com");
            // x is never -1 here, since text without the link returned above.
            if (x >= 0)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    string url = tweet.Text.Substring(x);
                    string[] split = url.Split(' ');
                    // The link runs from its start to the next space. For link text L followed by
                    // " nice", the request goes to L-thumb.jpg.
                    thumbnailUrl = split[0] + "-thumb.jpg";
                    HttpWebRequest wrGETURL = (HttpWebRequest)WebRequest.Create(thumbnailUrl);
                    HttpWebResponse httpWebResponse = (HttpWebResponse)wrGETURL.GetResponse();
                    System.IO.Stream objStream = httpWebResponse.GetResponseStream();
                    twitPicBox1.Image = new Bitmap(objStream);
                    Cursor.Current = Cursors.Default;
                    objStream.Close();
                }
                catch (Exception ex)
                {
                    // Failures are recorded in LastCommString.
                    ceTwit.LastCommString = "An error occured loading a twitpic " + ex.ToString();
                    twitPicBox1.Visible = false;
                    Cursor.Current = Cursors.Default;
                }
            }

        }

        private void menuItem4_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Toggles the status this entry replies to. The in_reply_to field of the shown table's row
        /// at the main list's index supplies the id. An empty field, including DBNull, whose
        /// ToString is empty, leaves the label hidden. A failed fetch shows ": " and leaves the
        /// error in ceTwit.LastCommString.
        /// </summary>
        private void menuItem4_Click_1(object sender, EventArgs e)
        {
            if (!replyStatus.Visible)
            {
                if (shownTable.Rows[ceTwit.mainForm.timeline2.SelectedIndex]["in_reply_to"].ToString() != "")
                {
                    Cursor.Current = Cursors.WaitCursor;
                    replyStatus.Visible = true;
                    replyStatus.Text = fetchSingleTweet(shownTable.Rows[ceTwit.mainForm.timeline2.SelectedIndex]["in_reply_to"].ToString());
                    Cursor.Current = Cursors.Default;
                }
                else
                {
                    replyStatus.Visible = false;
                }
            }
            else
            {
                replyStatus.Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls at 96-DPI sizes that AutoScaleMode.Dpi scales on the device, and the
        /// constructor then resizes tweet and replyStatus from the real form size. The menu holds
        /// Close plus a submenu with the twitpic and replied-to toggles.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.tweet = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
            this.screenNameText = new System.Windows.Forms.Label();
            this.twitPicBox1 = new System.Windows.Forms.PictureBox();
            this.replyStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Close";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuItem3);
            this.menuItem2.MenuItems.Add(this.menuItem4);
            this.menuItem2.Text = "Menu";
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Show/HideTwitPic";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Show/Hide Replied to";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click_1);
            // 
            // tweet
            // 
            this.tweet.Location = new System.Drawing.Point(14, 58);
            this.tweet.Name = "tweet";
            this.tweet.Size = new System.Drawing.Size(156, 114);
            this.tweet.ParentChanged += new System.EventHandler(this.tweet_ParentChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(13, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.vScrollBar1.Location = new System.Drawing.Point(0, 0);
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new System.Drawing.Size(10, 180);
            this.vScrollBar1.TabIndex = 2;
            // 
            // screenNameText
            // 
            this.screenNameText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.screenNameText.Font = new System.Drawing.Font("Segoe Condensed", 12F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))));
            this.screenNameText.Location = new System.Drawing.Point(67, 3);
            this.screenNameText.Name = "screenNameText";
            this.screenNameText.Size = new System.Drawing.Size(106, 30);
            // 
            // twitPicBox1
            // 
            this.twitPicBox1.Location = new System.Drawing.Point(14, 22);
            this.twitPicBox1.Name = "twitPicBox1";
            this.twitPicBox1.Size = new System.Drawing.Size(150, 150);
            this.twitPicBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.twitPicBox1.Visible = false;
            // 
            // replyStatus
            // 
            this.replyStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.replyStatus.Location = new System.Drawing.Point(14, 68);
            this.replyStatus.Name = "replyStatus";
            this.replyStatus.Size = new System.Drawing.Size(159, 112);
            this.replyStatus.Text = "label1";
            this.replyStatus.Visible = false;
            // 
            // Zoom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.replyStatus);
            this.Controls.Add(this.twitPicBox1);
            this.Controls.Add(this.screenNameText);
            this.Controls.Add(this.vScrollBar1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.tweet);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "Zoom";
            this.Text = "Zoom";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Zoom_KeyDown);
            this.ResumeLayout(false);

        }

    }
}
