/*
 * Shows ceTwit.LastCommString, the text kept from the last network call, read-only. It is copied
 * once in the constructor, so a later call doesn't update a view that is already open. Close
 * returns to the main form.
 */
namespace ceTwit_sp
{
    using System;

    using System.Drawing;
    using System.Windows.Forms;

using System.ComponentModel;

public class LastComm : Form
{
    private IContainer components;
    private MainMenu mainMenu1;
    private TextBox lastCommText;
    private MenuItem menuItem1;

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
        this.lastCommText = new TextBox();
        this.SuspendLayout();
        // 
        // mainMenu1
        // 
        this.mainMenu1.MenuItems.Add(this.menuItem1);
        // 
        // menuItem1
        // 
        this.menuItem1.Text = "Close";
        this.menuItem1.Click += new EventHandler(this.menuItem1_Click);
        // 
        // lastCommText
        // 
        this.lastCommText.Dock = DockStyle.Fill;
        this.lastCommText.Multiline = true;
        this.lastCommText.Name = "lastCommText";
        this.lastCommText.ReadOnly = true;
        this.lastCommText.ScrollBars = ScrollBars.Vertical;
        this.lastCommText.TabIndex = 0;
        // 
        // LastComm
        // 
        this.AutoScaleDimensions = new SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.ClientSize = new Size(176, 180);
        this.Controls.Add(this.lastCommText);
        this.Menu = this.mainMenu1;
        this.Name = "LastComm";
        this.Text = "LastComm";
        this.ResumeLayout(false);
    }

    public LastComm()
    {
        InitializeComponent();
        lastCommText.Text = ceTwit.LastCommString;
    }

    private void menuItem1_Click(object sender, EventArgs e)
    {
        ceTwit.mainForm.Show();
        this.Close();
    }
}
}
