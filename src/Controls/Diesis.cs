/*
 * Shows one template page as a tab holding a borderless RichTextBox that fills the page. The text
 * can be read or replaced whole or by lines, and words in it can be coloured. It can also be
 * written to a file, copied to the clipboard under the page's name, or turned into a ResSet for
 * posting. GetTemplateAsResSet reads the snapshot that SaveBody takes, so SaveBody must run first;
 * until then body is null and the Replace call throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Twin;

namespace K2S.Controls
{
	public class Diesis : TabPage
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RichTextBox textBox;

		/// <summary>
		/// The page's own name, used for the clipboard text and the ResSet's Name even when the tab
		/// shows a tag instead.
		/// </summary>
		private String name;
		private String body;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.textBox = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// textBox
			// 
			this.textBox.BackColor = System.Drawing.Color.LavenderBlush;
			this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(100, 96);
			this.textBox.TabIndex = 0;
			this.textBox.Text = "";
			this.ResumeLayout(false);
		}

		public String Contents {
			get {
				return this.textBox.Text;
			}
			set {
				this.textBox.Text = value;
			}
		}

		public string[] Lines {
			get {
				return this.textBox.Lines;
			}
			set {
				this.textBox.Lines = value;
			}
		}

		/// <summary>
		/// The tab shows the tag in 【】 when one is given, else the name; a dirty page gets " *", so
		/// tag "か" with bDirty gives "【か】 *".
		/// </summary>
		public Diesis( String name, String nameTag, bool bDirty )
		{
			InitializeComponent();
			this.name = name;
			this.Text = (nameTag.Length > 0) ? "【" + nameTag + "】" : name;
			if (bDirty) {
				this.Text += " *";
			}

			// The text box is added and docked only after InitializeComponent built it, so it
			// fills the whole page.
			this.Controls.Add( this.textBox );
			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
		}

		public void ColoringWords(List<String> words, Color color)
		{
			// Mono drops colours set before the text box has its window, so the window is made first.
			IntPtr handle = this.textBox.Handle;
			foreach (String word in words) {
				ColoringWord(word,color);
			}
		}

		/// <summary>
		/// Only the first occurrence is coloured, and a word that is absent changes nothing;
		/// afterwards the caret goes to the end of the text.
		/// </summary>
		public void ColoringWord( String word, Color color )
		{
			int index = textBox.Text.IndexOf(word);
			if (index != -1) {
				this.textBox.SelectionStart = index;
				this.textBox.SelectionLength = word.Length;
				this.textBox.SelectionColor = color;
				this.textBox.SelectionStart = this.textBox.Text.Length;
			}
		}

		public void SaveBody()
		{
			this.body = this.Contents;
		}

		public void SaveFile( String strFilename )
		{
			// Mono's RichTextBox saves plain text as ASCII, so the lines are written in the system's
			// encoding here, as Windows saves plain text.
			System.IO.File.WriteAllLines( strFilename, this.textBox.Lines, System.Text.Encoding.Default );
		}

		public void CopyToClipboard()
		{
			// Gives the name, a blank line, then the text, e.g. "発走委員\n\n" followed by the page.
			Clipboard.SetText(this.name + "\n\n" + this.textBox.Text, TextDataFormat.Text);
		}

		public ResSet GetTemplateAsResSet()
		{
			ResSet aResSet = new ResSet();
			aResSet.Name = this.name;
			aResSet.Email = "sage";
			// Spaces before line breaks are dropped and then every break becomes CRLF, so "a \nb"
			// becomes "a\r\nb".
			aResSet.Body = this.body.Replace(" \n","\n").Replace("\n","\r\n");
			return aResSet;
		}
	}
}
