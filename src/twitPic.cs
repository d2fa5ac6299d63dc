/*
 * Uploads a picture with a message to the twitpic uploadAndPost service, which takes the account
 * name and password as form fields rather than as HTTP credentials. Pick Picture stores the chosen
 * path in picPath, and Upload refuses to run until one is picked. Upload then builds a
 * multipart/form-data body in memory and posts it. Success is judged by whether the response
 * contains a <mediaurl> tag, not by HTTP status. On success, and on Cancel, threadLock is cleared
 * and the main form is shown again.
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

public class twitPic : Form
{
    private IContainer components;
    private MainMenu mainMenu1;
    public Label statusLabel;
    public TextBox statusText;
    private MenuItem menuItem1;
    private MenuItem menuItem2;
    private MenuItem menuItem3;
    private MenuItem menuItem4;
    private Label charCount;
    private Label picLabel;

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
        this.menuItem3 = new MenuItem();
        this.menuItem4 = new MenuItem();
        this.statusLabel = new Label();
        this.statusText = new TextBox();
        this.charCount = new Label();
        this.picLabel = new Label();
        this.SuspendLayout();
        // 
        // mainMenu1
        // 
        this.mainMenu1.MenuItems.Add(this.menuItem1);
        this.mainMenu1.MenuItems.Add(this.menuItem2);
        // 
        // menuItem1
        // 
        this.menuItem1.Text = "Upload";
        this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
        // 
        // menuItem2
        // 
        this.menuItem2.MenuItems.Add(this.menuItem3);
        this.menuItem2.MenuItems.Add(this.menuItem4);
        this.menuItem2.Text = "Menu";
        // 
        // menuItem3
        // 
        this.menuItem3.Text = "Pick Picture";
        this.menuItem3.Click += new EventHandler(this.menuItem3_Click);
        // 
        // menuItem4
        // 
        this.menuItem4.Text = "Cancel";
        this.menuItem4.Click += new EventHandler(this.menuItem4_Click);
        // 
        // picLabel
        // 
        this.picLabel.Location = new Point(0, 3);
        this.picLabel.Name = "picLabel";
        this.picLabel.Size = new Size(115, 22);
        this.picLabel.Text = "No picture";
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
        // twitPic
        // 
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.AutoScroll = true;
        this.ClientSize = new Size(176, 180);
        this.Controls.Add(this.picLabel);
        this.Controls.Add(this.charCount);
        this.Controls.Add(this.statusLabel);
        this.Controls.Add(this.statusText);
        this.Menu = this.mainMenu1;
        this.Name = "twitPic";
        this.Text = "twitpic";
        this.ResumeLayout(false);
    }

    /// <summary>
    /// An empty string stands for "no picture picked"; Upload checks for it.
    /// </summary>
    private string picPath = "";

    public twitPic()
    {
        InitializeComponent();
    }

    private void menuItem3_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog dialog = new OpenFileDialog())
        {
            // The filter lists common image extensions. Only an OK result changes picPath, so
            // cancelling the dialog keeps the previous pick.
            dialog.Filter = "Pictures|*.jpg;*.jpeg;*.png;*.gif;*.bmp";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                picPath = dialog.FileName;
                picLabel.Text = Path.GetFileName(picPath);
            }
        }
    }

    private void menuItem1_Click(object sender, EventArgs e)
    {
        if (picPath == "")
        {
            statusLabel.Text = "Pick a picture first";
            return;
        }
        Cursor.Current = Cursors.WaitCursor;
        int retVal = upload();
        Cursor.Current = Cursors.Default;
        // As in status, 200 and 400 are this class's own result codes.
        if (retVal != 200)
        {
            return;
        }
        menuItem4_Click(sender, e);
    }

    private void menuItem4_Click(object sender, EventArgs e)
    {
        // Clears ceTwit.threadLock before returning to the main form.
        ceTwit.threadLock = false;
        ceTwit.mainForm.Show();
        this.Close();
    }

    private int upload()
    {
        // The boundary appends the clock's ticks in hex, so ticks of 255 would give
        // "----ceTwitff". Every part delimiter and the closing line are built from it.
        string boundary = "----ceTwit" + DateTime.Now.Ticks.ToString("x");
        // The whole body is built in memory first, so its length is known when ContentLength is
        // set; the picture file is read into memory in full.
        MemoryStream body = new MemoryStream();
        writePart(body, boundary, "username", ceTwit.username);
        writePart(body, boundary, "password", ceTwit.password);
        writePart(body, boundary, "message", statusText.Text);
        // After the three text fields comes the header of the file part, naming the picked file;
        // the raw picture bytes follow it.
        byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"media\"; filename=\"" +
            Path.GetFileName(picPath) + "\"\r\nContent-Type: image/jpeg\r\n\r\n");
        body.Write(head, 0, head.Length);
        byte[] picture = File.ReadAllBytes(picPath);
        body.Write(picture, 0, picture.Length);
        // The closing delimiter ends with two hyphens, which marks the end of the multipart body.
        byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
        body.Write(tail, 0, tail.Length);

        // The same process-wide switch as in status.post, so the body goes out without waiting for
        // 100 Continue.
        ServicePointManager.Expect100Continue = false;
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://twitpic.com/api/uploadAndPost");
            request.Method = "POST";
            // The timeout is 30 seconds, three times the 10 seconds that status.post uses.
            request.Timeout = 30000;
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.ContentLength = body.Length;
            using (Stream dataStream = request.GetRequestStream())
            {
                body.WriteTo(dataStream);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                ceTwit.LastCommString = reader.ReadToEnd();
            }
        }
        catch (WebException ex)
        {
            // The exception text is stored in place of a response, and the <mediaurl> check below
            // then decides the result.
            ceTwit.LastCommString = ex.ToString();
        }
        // Only the presence of a <mediaurl> tag counts as success, so a reply that has no such tag
        // counts as a failure even when it came with HTTP 200.
        if (ceTwit.LastCommString.IndexOf("<mediaurl>") < 0)
        {
            statusLabel.Text = "Error uploading to twitpic";
            return 400;
        }
        return 200;
    }

    /// <summary>
    /// Writes one text field as a multipart part: the delimiter line, a Content-Disposition line
    /// with the field name, a blank line, then the value and CRLF. For example, name "message" with
    /// value "hi" gives --B, then Content-Disposition: form-data; name="message", an empty line,
    /// and hi, each line ending in CRLF.
    /// </summary>
    private static void writePart(Stream body, string boundary, string name, string value)
    {
        byte[] part = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" + value + "\r\n");
        body.Write(part, 0, part.Length);
    }

    private void statusText_TextChanged(object sender, EventArgs e)
    {
        // Shows how many of the 140 characters are left, e.g. 140 − 40 = 100.
        charCount.Text = Convert.ToString(statusText.MaxLength - statusText.TextLength);
    }
}
}
