/*
 * Shows the app's settings in an editable form and, on Save, writes them both to the current
 * user's registry key ceTwit\Settings and to the static fields of ceTwit, so the running app uses
 * them at once. The constructor fills each control from those static fields, so the form shows
 * whatever they hold when it is built. Save checks that item height and refresh time parse as
 * integers before anything is written. Save and Cancel both end by showing ceTwit.mainForm again
 * and closing this form.
 */
namespace ceTwit_sp
{
    using System;

    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.Win32;

using System.ComponentModel;

public class Account : Form
{
    private IContainer components;
    private MainMenu mainMenu1;
    private MenuItem menuItem1;
    private MenuItem menuItem2;
    private Label statusLabel;
    private TextBox username;
    private TextBox password;
    private TextBox itemheight;
    private TextBox cacheDir;
    private TextBox PingFMkey;
    private CheckBox Avatars;
    private TextBox refreshTime;
    private CheckBox vibrate;
    private TextBox soundpath;
    private CheckBox autoRefreshStart;

    protected override void Dispose(bool disposing)
    {
        if ((disposing && (this.components != null)))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Stacks the ten setting controls in one column starting at y=20, below the status label. Each
    /// text box gets an 18-pixel caption label above it, showing the box's Name, and then every
    /// control takes 26 pixels. For example, the username caption sits at 20, its box at 38, and
    /// the password caption at 64. Check boxes get no caption and show their own Text. TabIndex is
    /// set to the control's y position, so tab order follows the layout from top to bottom.
    /// </summary>
    private void InitializeComponent()
    {
        this.mainMenu1 = new MainMenu();
        this.menuItem1 = new MenuItem();
        this.menuItem2 = new MenuItem();
        this.statusLabel = new Label();
        this.username = new TextBox();
        this.password = new TextBox();
        this.itemheight = new TextBox();
        this.cacheDir = new TextBox();
        this.PingFMkey = new TextBox();
        this.Avatars = new CheckBox();
        this.refreshTime = new TextBox();
        this.vibrate = new CheckBox();
        this.soundpath = new TextBox();
        this.autoRefreshStart = new CheckBox();
        this.SuspendLayout();
        // 
        // mainMenu1
        // 
        this.mainMenu1.MenuItems.Add(this.menuItem1);
        this.mainMenu1.MenuItems.Add(this.menuItem2);
        // 
        // menuItem1
        // 
        this.menuItem1.Text = "Save";
        this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
        // 
        // menuItem2
        // 
        this.menuItem2.Text = "Cancel";
        this.menuItem2.Click += new EventHandler(this.menuItem2_Click);
        // 
        // statusLabel
        // 
        this.statusLabel.Location = new Point(0, 0);
        this.statusLabel.Name = "statusLabel";
        this.statusLabel.Size = new Size(160, 20);
        // 
        // the settings, one row each
        // 
        this.username.Name = "Username";
        this.password.Name = "Password";
        this.password.PasswordChar = '*';
        this.itemheight.Name = "itemheight";
        this.cacheDir.Name = "cacheDir";
        this.PingFMkey.Name = "PingFMkey";
        this.Avatars.Name = "Avatars";
        this.Avatars.Text = "Avatars";
        this.refreshTime.Name = "refreshTime";
        this.vibrate.Name = "vibrate";
        this.vibrate.Text = "vibrate";
        this.soundpath.Name = "soundpath";
        this.autoRefreshStart.Name = "autoRefreshStart";
        this.autoRefreshStart.Text = "autoRefreshStart";
        int top = 20;
        foreach (Control field in new Control[] { this.username, this.password, this.itemheight, this.cacheDir,
            this.PingFMkey, this.Avatars, this.refreshTime, this.vibrate, this.soundpath, this.autoRefreshStart })
        {
            if (field is TextBox)
            {
                Label caption = new Label();
                caption.Location = new Point(0, top);
                caption.Size = new Size(160, 18);
                caption.Text = field.Name;
                this.Controls.Add(caption);
                top += 18;
            }
            field.Location = new Point(0, top);
            field.Size = new Size(160, 22);
            field.TabIndex = top;
            this.Controls.Add(field);
            top += 26;
        }
        // 
        // Account
        // 
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.AutoScroll = true;
        this.ClientSize = new Size(176, 180);
        this.Controls.Add(this.statusLabel);
        this.Menu = this.mainMenu1;
        this.Name = "Account";
        this.Text = "Account";
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Copies the current values from ceTwit's static fields into the controls; the numbers are
    /// shown as text so Save can parse them back.
    /// </summary>
    public Account()
    {
        InitializeComponent();
        username.Text = ceTwit.username;
        password.Text = ceTwit.password;
        itemheight.Text = ceTwit.itemheight.ToString();
        cacheDir.Text = ceTwit.cacheDir;
        PingFMkey.Text = ceTwit.PingFMkey;
        Avatars.Checked = ceTwit.avatars;
        refreshTime.Text = ceTwit.refreshtime.ToString();
        vibrate.Checked = ceTwit.vibrate;
        soundpath.Text = ceTwit.soundpath;
        autoRefreshStart.Checked = ceTwit.autoRefreshStart;
    }

    private void menuItem1_Click(object sender, EventArgs e)
    {
        int height;
        int refresh;
        // Both numbers are parsed before the registry is opened, so a bad entry such as "4o"
        // leaves the registry and the ceTwit fields unchanged and only sets the status message.
        if (!int.TryParse(itemheight.Text, out height) || !int.TryParse(refreshTime.Text, out refresh))
        {
            statusLabel.Text = "itemheight and refreshTime are numbers";
            return;
        }
        // CreateSubKey opens the key, or creates it if it is absent; the finally block closes it
        // even if a SetValue call throws.
        RegistryKey rk = Registry.CurrentUser.CreateSubKey("ceTwit\\Settings");
        try
        {
            rk.SetValue("Username", username.Text);
            rk.SetValue("Password", password.Text);
            rk.SetValue("itemheight", height);
            rk.SetValue("cacheDir", cacheDir.Text);
            rk.SetValue("PingFMkey", PingFMkey.Text);
            // Booleans are stored as the text "True" or "False", while itemheight and refreshTime
            // are stored as integers.
            rk.SetValue("Avatars", Avatars.Checked.ToString());
            rk.SetValue("refreshTime", refresh);
            rk.SetValue("vibrate", vibrate.Checked.ToString());
            rk.SetValue("soundpath", soundpath.Text);
            rk.SetValue("autoRefreshStart", autoRefreshStart.Checked.ToString());
        }
        finally
        {
            rk.Close();
        }
        // The static fields are updated only after the registry writes finished without throwing,
        // so the running app picks up the new values without rereading the registry.
        ceTwit.username = username.Text;
        ceTwit.password = password.Text;
        ceTwit.itemheight = height;
        ceTwit.cacheDir = cacheDir.Text;
        ceTwit.PingFMkey = PingFMkey.Text;
        ceTwit.avatars = Avatars.Checked;
        ceTwit.refreshtime = refresh;
        ceTwit.vibrate = vibrate.Checked;
        ceTwit.soundpath = soundpath.Text;
        ceTwit.autoRefreshStart = autoRefreshStart.Checked;
        // The new row height is pushed straight into the main form's timeline list, which already
        // exists.
        ceTwit.mainForm.timeline2.ItemHeight = height;
        if (ceTwit.dt.Rows.Count == 0)
        {
            // The list holds only the "configure an account" prompt, which has no row to draw.
            ceTwit.mainForm.timeline2.Items.Clear();
        }
        // Reuses Cancel's handler to return to the main form once saving is done.
        menuItem2_Click(sender, e);
    }

    /// <summary>
    /// Cancel writes nothing, so any edits left in the controls are dropped.
    /// </summary>
    private void menuItem2_Click(object sender, EventArgs e)
    {
        ceTwit.mainForm.Show();
        this.Close();
    }
}
}
