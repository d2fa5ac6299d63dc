/*
 * Composes and posts a status update of up to 140 characters, sent as a reply when
 * ceTwit.in_reply_to_status_id is set. Update calls update, which form-encodes the text and sends
 * it through the static post helper. The form closes only on success; on failure it shows a
 * message and stays open. Cancel, which success also runs, clears the shared reply id, dUser and
 * threadLock fields of ceTwit before showing the main form. Follow calls post too, so post carries
 * the shared HTTP settings and credentials.
 */
namespace ceTwit_sp
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;

    using System.Drawing;
    using System.Windows.Forms;

using System.ComponentModel;

public class status : Form
{
    private IContainer components;
    private MainMenu mainMenu1;
    public Label statusLabel;
    public TextBox statusText;
    private MenuItem menuItem1;
    private MenuItem menuItem2;
    private Label charCount;

    protected override void Dispose(bool disposing)
    {
        if ((disposing && (this.components != null)))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.mainMenu1 = new MainMenu();
        this.menuItem1 = new MenuItem();
        this.menuItem2 = new MenuItem();
        this.statusLabel = new Label();
        this.statusText = new TextBox();
        this.charCount = new Label();
        this.SuspendLayout();
        // 
        // mainMenu1
        // 
        this.mainMenu1.MenuItems.Add(this.menuItem1);
        this.mainMenu1.MenuItems.Add(this.menuItem2);
        // 
        // menuItem1
        // 
        this.menuItem1.Text = "Update";
        this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
        // 
        // menuItem2
        // 
        this.menuItem2.Text = "Cancel";
        this.menuItem2.Click += new EventHandler(this.menuItem2_Click);
        // 
        // statusLabel
        // 
        this.statusLabel.Location = new Point(0, 117);
        this.statusLabel.Name = "statusLabel";
        this.statusLabel.Size = new Size(176, 60);
        // 
        // statusText
        // 
        this.statusText.Anchor = (AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right));
        this.statusText.Location = new Point(0, 27);
        this.statusText.MaxLength = 140;
        this.statusText.Multiline = true;
        this.statusText.Name = "statusText";
        this.statusText.Size = new Size(176, 83);
        this.statusText.TabIndex = 4;
        this.statusText.TextChanged += new EventHandler(this.statusText_TextChanged);
        // 
        // charCount
        // 
        this.charCount.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
        this.charCount.Location = new Point(115, 3);
        this.charCount.Name = "charCount";
        this.charCount.Size = new Size(61, 22);
        this.charCount.Text = "140";
        this.charCount.TextAlign = ContentAlignment.TopRight;
        // 
        // status
        // 
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.AutoScroll = true;
        this.ClientSize = new Size(176, 180);
        this.Controls.Add(this.charCount);
        this.Controls.Add(this.statusLabel);
        this.Controls.Add(this.statusText);
        this.Menu = this.mainMenu1;
        this.Name = "status";
        this.Text = "Status";
        this.ResumeLayout(false);
    }

    public status()
    {
        InitializeComponent();
    }

    private void menuItem1_Click(object sender, EventArgs e)
    {
        statusText.Enabled = false;
        statusLabel.Text = "";

        Cursor.Current = Cursors.WaitCursor;
        int retVal = update();
        Cursor.Current = Cursors.Default;

        statusText.Enabled = true;
        statusText.Focus();

        // update returns 200 or 400 as its own result codes, not as the server's status; only 200
        // closes the form.
        if (retVal != 200)
        {
            return;
        }
        menuItem2_Click(sender, e);
    }

    private void menuItem2_Click(object sender, EventArgs e)
    {
        // Clears the shared reply state, so the next status window doesn't inherit a reply target.
        statusLabel.Text = "";
        ceTwit.in_reply_to_status_id = "";
        ceTwit.dUser = "";
        ceTwit.threadLock = false;
        ceTwit.mainForm.Show();
        this.Close();
    }

    private int update()
    {
        string url = "https://twitter.com/statuses/update.xml";
        // The text goes through ceTwit.UrlEncode, but the reply id is appended as it stands,
        // giving for example status=<encoded text>&in_reply_to_status_id=123.
        string postString = "status=" + ceTwit.UrlEncode(statusText.Text);
        if (ceTwit.in_reply_to_status_id != "")
        {
            postString += "&in_reply_to_status_id=" + ceTwit.in_reply_to_status_id;
        }
        // post takes ContentLength from the length of this byte array.
        byte[] data = Encoding.ASCII.GetBytes(postString);

        try
        {
            ceTwit.LastCommString = post(url, data);
            return 200;
        }
        catch (WebException ex)
        {
            // A 401 response is reported as wrong credentials. Other HTTP errors, and failures
            // that carry no response, such as a timeout, get the generic message.
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
            {
                statusLabel.Text = "Error: User/Pass incorrect";
            }
            else
            {
                statusLabel.Text = "Error updating status";
            }
            // LastCommString keeps the shown message plus the exception message for the LastComm
            // view.
            ceTwit.LastCommString = statusLabel.Text + " " + ex.Message;
            return 400;
        }
    }

    // Posts with the account's Basic credentials and returns the response; a failure throws WebException.
    public static string post(string url, byte[] data)
    {
        // Turning off Expect: 100-continue sends the body with the headers instead of waiting for
        // an interim reply; the setting applies to the whole process through ServicePointManager.
        ServicePointManager.Expect100Continue = false;
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        CredentialCache cc = new CredentialCache();
        // The credentials are read from ceTwit on each call, so values saved in Account apply from
        // the next post on.
        cc.Add(new Uri(url), "Basic", new NetworkCredential(ceTwit.username, ceTwit.password));
        request.Credentials = cc;
        request.PreAuthenticate = true;
        // After a 10-second timeout the request throws WebException, which then carries no
        // Response.
        request.Timeout = 10000;
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        // ContentLength must equal the number of bytes written to the request stream below.
        request.ContentLength = data.Length;
        using (Stream dataStream = request.GetRequestStream())
        {
            dataStream.Write(data, 0, data.Length);
        }
        using (WebResponse response = request.GetResponse())
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            return reader.ReadToEnd();
        }
    }

    private void statusText_TextChanged(object sender, EventArgs e)
    {
        // Characters left = MaxLength − TextLength, so 25 typed characters show 140 − 25 = 115.
        charCount.Text = Convert.ToString(statusText.MaxLength - statusText.TextLength);
    }
}
}
