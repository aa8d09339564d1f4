/*
 * A borderless, topmost, slightly transparent form with a single rich text box that shows a
 * three-part notice. SetText writes the header with <b> and </b> tags stripped, then the title and
 * body on lines of their own. It then colours the header bold red and the title blue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace K2S.Controls
{
	public class PopupForm : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox richText;

		public PopupForm()
		{
			InitializeComponent();
		}

		public void SetText( String strHeader, String strTitle, String strBody )
		{
			richText.Dock = System.Windows.Forms.DockStyle.Fill;
			richText.Text = strHeader.Replace("<b>","").Replace("</b>","");
			// The title begins one character past this index, after the newline added next, so the
			// title's selection starts at titlebegin+1.
			int titlebegin = richText.Text.Length;

			richText.Text += "\n" + strTitle;
			richText.Text += "\n" + strBody + "\n";

			richText.SelectionStart = 0;
			richText.SelectionLength = titlebegin;

			richText.SelectionFont = new Font(richText.Font, System.Drawing.FontStyle.Bold );
			richText.SelectionColor = System.Drawing.Color.Red;

			richText.SelectionStart = titlebegin+1;
			richText.SelectionLength = strTitle.Length;

			richText.SelectionColor = System.Drawing.Color.Blue;

			richText.SelectionStart = 0;
			richText.SelectionLength = 0;
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.richText = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// richText
			// 
			this.richText.BackColor = System.Drawing.Color.LightGoldenrodYellow;
			this.richText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richText.Cursor = System.Windows.Forms.Cursors.Hand;
			this.richText.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richText.ForeColor = System.Drawing.SystemColors.WindowText;
			this.richText.Location = new System.Drawing.Point(99, 79);
			this.richText.Name = "richText";
			this.richText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.richText.Size = new System.Drawing.Size(92, 86);
			this.richText.TabIndex = 0;
			this.richText.Text = "";
			// 
			// PopupForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(360, 260);
			this.ControlBox = false;
			this.Controls.Add(this.richText);
			this.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
	}
}
