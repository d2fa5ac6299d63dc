/*
 * Sends a follow or unfollow request for the screen name typed in textBox1, with
 * ceTwit.followOperation choosing which: 1 means follow, any other value unfollow. label1 and
 * textBox1 are public, so the code that opens the form can preset the prompt and the name. The
 * response text, or the exception text on failure, is stored in ceTwit.LastCommString.
 */
namespace ceTwit_sp
{
    using System;
    using System.Net;

    using System.Drawing;
    using System.Windows.Forms;

using System.ComponentModel;

public class Follow : Form
{
    private IContainer components;
    private MainMenu mainMenu1;
    public Label label1;
    public TextBox textBox1;
    private MenuItem menuItem1;
    private MenuItem menuItem2;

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
        this.label1 = new Label();
        this.textBox1 = new TextBox();
        this.SuspendLayout();
        // 
        // mainMenu1
        // 
        this.mainMenu1.MenuItems.Add(this.menuItem1);
        this.mainMenu1.MenuItems.Add(this.menuItem2);
        // 
        // menuItem1
        // 
        this.menuItem1.Text = "Yes";
        this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
        // 
        // menuItem2
        // 
        this.menuItem2.Text = "Cancel";
        this.menuItem2.Click += new EventHandler(this.menuItem2_Click);
        // 
        // label1
        // 
        this.label1.Location = new Point(0, 3);
        this.label1.Name = "label1";
        this.label1.Size = new Size(176, 60);
        // 
        // textBox1
        // 
        this.textBox1.Anchor = (AnchorStyles.Top | (AnchorStyles.Left | AnchorStyles.Right));
        this.textBox1.Location = new Point(0, 70);
        this.textBox1.Name = "textBox1";
        this.textBox1.Size = new Size(176, 22);
        this.textBox1.TabIndex = 1;
        // 
        // Follow
        // 
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.AutoScroll = true;
        this.ClientSize = new Size(176, 180);
        this.Controls.Add(this.textBox1);
        this.Controls.Add(this.label1);
        this.Menu = this.mainMenu1;
        this.Name = "Follow";
        this.Text = "Follow";
        this.ResumeLayout(false);
    }

    public Follow()
    {
        InitializeComponent();
    }

    private void menuItem1_Click(object sender, EventArgs e)
    {
        string operation = ceTwit.followOperation == 1 ? "create" : "destroy";
        // With followOperation 1 and the name " bob ", the URL ends in friendships/create/bob.xml,
        // because the name is trimmed.
        string url = "https://twitter.com/friendships/" + operation + "/" + textBox1.Text.Trim() + ".xml";

        Cursor.Current = Cursors.WaitCursor;
        try
        {
            // Posts an empty body with the account's credentials. On success Yes is disabled and
            // Cancel becomes Close, so the request can't be sent twice.
            ceTwit.LastCommString = status.post(url, new byte[0]);
            label1.Text = (ceTwit.followOperation == 1 ? "Now following " : "Stopped following ") + textBox1.Text;
            menuItem1.Enabled = false;
            menuItem2.Text = "Close";
        }
        catch (WebException ex)
        {
            // On failure the full exception text is kept for the LastComm view, and the menu stays
            // unchanged so Yes can be pressed again.
            ceTwit.LastCommString = ex.ToString();
            label1.Text = "Error: " + ex.Message;
        }
        Cursor.Current = Cursors.Default;
    }

    private void menuItem2_Click(object sender, EventArgs e)
    {
        ceTwit.mainForm.Show();
        this.Close();
    }
}
}
