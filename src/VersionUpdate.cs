/*
 * Shows a small borderless splash form that checks for a newer client as soon as it loads, using
 * three alternative update servers. When no update is found, it closes with DialogResult OK. On an
 * error it shows a message, opens the download site and closes without setting a result. Updates
 * found are not handled by this form.
 */
using ELLANO.JST.Client.Properties;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using FSLib.App.SimpleUpdater;
using FSLib.App.SimpleUpdater.Defination;
namespace ELLANO.JST.Client
{
    public class VersionUpdate : Form
    {
        private Label label1;
        private System.ComponentModel.IContainer components = null;
        public VersionUpdate()
        {
            InitializeComponent();
        }
        private void VersionUpdate_Load(object sender, EventArgs e)
        {
            try
            {
                var updateServerInfo = new UpdateServerInfo[] { new UpdateServerInfo(@"https://update.portal-one.example/hhb/client/{0}", "update_c.xml"),new UpdateServerInfo(@"https://update.portal-two.example/hhb/client/{0}",  "update_c.xml"), new UpdateServerInfo(@"https://update.portal-three.example/hhb/client/{0}", "update_c.xml") };
                // All handlers are attached before the check starts so no outcome is missed.
                var updater = Updater.CreateUpdaterInstance(updateServerInfo);
                updater.UpdatesFound += (s, ea) =>
                {
                };
                updater.NoUpdatesFound += (s, ea) =>
                {
                    // Setting DialogResult on a modal form closes it, and the caller can treat OK
                    // as clear to continue.
                    DialogResult = DialogResult.OK;
                    Close();
                };
                updater.Error += (s, ea) =>
                {
                    MessageBox.Show("检测更新失败,请前往官网下载最新客户端！");
                    Process.Start("http://down.portal-one.example/");
                    // Closing a modal form without a DialogResult leaves Cancel for the caller.
                    Close();
                };
                updater.Context.EnableEmbedDialog = false;
                updater.BeginCheckUpdateInProcess();
            }
            catch (Exception ex)
            {
                // This catches only failures while setting up the check, not errors raised later
                // through the updater's events.
                MessageBox.Show(ex.ToString());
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionUpdate));
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(197, 46);
            this.label1.Name = "label1";
            this.label1.Size = new Size(160, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "检测程序版本中......";
            // 
            // VersionUpdate
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(562, 122);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VersionUpdate";
            this.Opacity = 0.9D;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "检查更新";
            this.Load += new System.EventHandler(this.VersionUpdate_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
