namespace ceTwit_sp
{
    using System;
    using System.IO;
    using System.Net;
	using System.Text;
	
    using System.Drawing;
    using System.Windows.Forms;
    using OpenNETCF.Windows.Forms;
	
using System.ComponentModel;

public class pingfm : Form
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
        this.statusLabel.Size = new Size(176, 22);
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
        // pingfm
        // 
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.AutoScroll = true;
        this.ClientSize = new Size(176, 180);
        this.Controls.Add(this.charCount);
        this.Controls.Add(this.statusLabel);
        this.Controls.Add(this.statusText);
        this.Menu = this.mainMenu1;
        this.Name = "pingfm";
        this.Text = "ping.fm";
        this.Load += new EventHandler(this.pingfm_Load);
        this.ResumeLayout(false);
    }
    
	
	/// Initializes a new instance of the form.
    public pingfm()
    {
        // Required to support the Windows Forms Designer
        InitializeComponent();
    }

    private void pingfm_Load(object sender, EventArgs e)
    {

    }

    private void menuItem1_Click(object sender, EventArgs e)
    {			
        int retVal = 0;

        statusText.Enabled = false;
        statusLabel.Text = "";
        
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        // Blocks the UI thread until the post finishes or throws; the text box is disabled and the
        // wait cursor shown for that whole time.
        retVal = update();
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

        statusText.Enabled = true;
        statusText.Focus();

        // If update failed....
        if (retVal != 200 )
        {	
            Text = "ping.fm";
            return;
        }

        // Success and Cancel both clear the label, dUser and threadLock and show the main screen before
        // closing this form.
        statusLabel.Text = "";
        ceTwit.dUser = "";
        ceTwit.threadLock = false;
        ceTwit.mainForm.Show();
        this.Close();
    }

    private void menuItem2_Click(object sender, EventArgs e)
    {
		statusLabel.Text = "";
		ceTwit.dUser = "";
		ceTwit.threadLock = false;
        ceTwit.mainForm.Show();
		this.Close();
    }

	
    private int update()
    {
    	int returnVal = 200;
        Text = "Sending Update....";
		
		string app_key = "YOUR_PINGFM_API_KEY";
		string user_key = ceTwit.PingFMkey;

		// Create an ASCII encoder.
		System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
		
		string postString = "api_key=" + app_key;
		postString = postString + "&user_app_key=" + user_key;
		postString = postString + "&post_method=default";
		// The body is percent-escaped, so the ASCII encoding below gets only ASCII characters even
		// for non-ASCII text.
		postString = postString + "&body=" + Uri.EscapeDataString(statusText.Text);
		
		// Code the http query string.
		byte[] data = encoding.GetBytes(postString);
		
		try 
		{
			// Create a request using a URL that can receive a post. 
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://api.ping.fm/v1/user.post");
			
			// Set the Method property of the request to POST.
			request.Method = "POST";
			
			// Set the ContentType property of the WebRequest.
			request.ContentType = "application/x-www-form-urlencoded";
			// Must equal the encoded byte count and be set before GetRequestStream, or the request
			// fails.
			request.ContentLength = data.Length;
            
			// Get the request stream.
			Stream dataStream = request.GetRequestStream();
			
			// Write the data to the request stream.
			dataStream.Write(data, 0, data.Length);
			
			// Close the Stream object.
			dataStream.Close();
			
			// Get the response.
			WebResponse response = request.GetResponse();
			
			// Get the response stream.
			Stream resStream = response.GetResponseStream();
			
			// Open the stream using a StreamReader for easy access.
			StreamReader reader = new StreamReader(resStream);
			
			// Read the content
			string responseFromServer = reader.ReadToEnd();

			// Store the last comm
			ceTwit.LastCommString = responseFromServer;
			
			// The service answers <rsp status="OK"> on success and <rsp status="FAIL"> otherwise,
			// for instance for a wrong user key.
			returnVal = 200;
			if (responseFromServer.IndexOf("status=\"OK\"") < 0)
			{
				statusLabel.Text = "Error updating ping.fm";
				returnVal = 400;
			}
			
			// Clean up the streams.
			response.Close();
			resStream.Close();
			reader.Close();		

		}
		catch
		{
			ceTwit.LastCommString = "Error updating ping.fm";
			statusLabel.Text = "Error updating ping.fm";
			returnVal = 400;
		}
		
		return returnVal;		
    }
	
	public string base64Encode(string data)
	{
		try
		{
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(data));
		}
		catch(Exception e)
		{
			throw new Exception("Error in base64Encode" + e.Message);
        }
	}

    private void statusText_TextChanged(object sender, EventArgs e)
    {
        // MaxLength is 140, so this shows 0 to 140; e.g. 25 characters typed shows 115.
        charCount.Text = Convert.ToString(statusText.MaxLength - statusText.TextLength);
    }
}
}
