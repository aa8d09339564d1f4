/*
 * Displays a borderless, topmost, 90%-opaque window filled by one rich text box and kept off the
 * taskbar. Callers place it manually and call SetText to fill in a colored header, title and body.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace K2S.Forms
{
	public class PopupForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox richText;

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.richText = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			this.richText.BackColor = System.Drawing.Color.LightGoldenrodYellow;
			this.richText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richText.Cursor = System.Windows.Forms.Cursors.Hand;
			this.richText.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.richText.ForeColor = System.Drawing.SystemColors.WindowText;
			this.richText.Location = new System.Drawing.Point(99, 79);
			this.richText.Name = "richText";
			this.richText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.richText.Size = new System.Drawing.Size(92, 86);
			this.richText.TabIndex = 0;
			this.richText.Text = "";
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(360, 260);
			this.ControlBox = false;
			this.Controls.Add(this.richText);
			this.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PopupForm";
			this.Opacity = 0.9;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "PopupForm";
			this.TopMost = true;
			this.TransparencyKey = System.Drawing.Color.DimGray;
			this.ResumeLayout(false);
		}
		#endregion

		public PopupForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Strips &lt;b&gt; tags from the header and makes it bold red, then colors the title blue;
		/// e.g. header "Ab" gives nameEndPos 2, so the title starts at 3, just after the newline.
		/// </summary>
		public void SetText(string strHeader, string strTitle, string strBody)
		{
			richText.Dock = System.Windows.Forms.DockStyle.Fill;
			richText.Text = strHeader.Replace("<b>", "").Replace("</b>", "");
			int nameEndPos = richText.Text.Length;
			richText.Text += "\n" + strTitle;
			richText.Text += "\n" + strBody + "\n";
			richText.SelectionStart = 0;
			richText.SelectionLength = nameEndPos;
			richText.SelectionFont = new System.Drawing.Font(richText.Font, FontStyle.Bold);
			richText.SelectionColor = Color.Red;
			richText.SelectionStart = nameEndPos + 1;
			richText.SelectionLength = strTitle.Length;
			richText.SelectionColor = Color.Blue;
			richText.SelectionStart = 0;
			richText.SelectionLength = 0;
		}
	}
}
