/*
 * Drives a template window and tray popups around one Keystone instance. The constructor fills a
 * Keystone.Solonaway with regexes, board settings, sixteen categories and delimiters, then builds
 * Keystone and EyePopper from it. MakeTemplate rebuilds all tabs from Keystone's results: three
 * fixed templates, one tab per category, a tally and the previous thread's title and URL.
 * Selecting a tab sends its template to the browser, and the status-strip buttons save or copy
 * every tab. Tray clicks run OnThreadUpdated, which stores popup text in the strPop fields and
 * starts a thread that slides a PopupForm in and out.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Threading;
using K2S.Forms;
using K2S.Utility;
using Diesis = K2S.Controls.Diesis;
using Twin.Forms;

namespace K2S
{
	public class TenPoint : System.Windows.Forms.Form
	{
		private string strTitleEyePopper;
		private Keystone keystone;
		private Keystone.Solonaway param;
		private string strTitleTwinkleBride;
		/// <summary>
		/// Passed to Keystone through param, and to Twinie.TwinieMain each time the browser window
		/// is created.
		/// </summary>
		private string[] args;
		private Twin2IeBrowser twinkle;
		private System.Threading.Timer timerThreadUpdate;
		/// <summary>
		/// The three strPop fields carry popup text from OnThreadUpdated to the PopupForm thread;
		/// they are written before that thread starts and are only read by it.
		/// </summary>
		private string strPopTitle;
		private string strPopHeader;
		private string strPopBody;
		private bool bBaroon;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem menuClose;
		private System.Windows.Forms.ToolStripMenuItem menuRestore;
		private System.Windows.Forms.ToolStripMenuItem menuUpdate;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.ToolStripMenuItem menuTemplate;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripSplitButton buttonSaveTemplateFiles;
		private System.Windows.Forms.ToolStripSplitButton buttonCopyToClipboard;

		private EyePopper eyePopper;

		public TenPoint(string[] args)
		{
			InitializeComponent();

			System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
			this.args = args;

            strTitleEyePopper = "K2S.EyePopper Ver. " + versionInfo.ProductVersion;
            // Both handlers turn a minimize or a user close into hiding, which keeps the form and
            // its state alive for later MakeTemplate calls.
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TenPointClosing);
            this.SizeChanged += new System.EventHandler(this.TenPointSizeChanged);

			param = new Keystone.Solonaway();
			// rexThread needs four literals in this order and captures the digits right after the
			// third; rexMaster and rexQuerist match wherever one of their alternatives appears.
			param.rexThread = new System.Text.RegularExpressions.Regex(".*審議.*質問.*競馬(\\d+).*確定.*", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
			param.rexMaster = new System.Text.RegularExpressions.Regex("(出題|しゅつだい|がいしゅつ).*", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
			param.rexQuerist = new System.Text.RegularExpressions.Regex("(質問|しつもん|確定|かくてい).*", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
			param.strBoardName = "競馬２";
			param.strBoardDomainPath = "2ch.net/uma";
			param.strEosName = "がいしゅつ";
			param.tagAlreadyAnswered = MakeTemplateParam();
			param.parenthesisLeft = "【";
			param.parenthesisRight = "】";
			// strTemplateDelimiter follows each word in MakeTemplate and is trimmed from the end
			// of each section; strResDelimiter is not read by this class.
			param.strTemplateDelimiter = "、";
			param.strResDelimiter = "　";
			// The template posts are looked for among the first nMaxTemplateDepth posts, once there are that many.
			param.nMaxTemplateDepth = 30;
			param.args = args;
			// Keystone receives param only after every field is set; MakeTemplate also reads
			// param's parenthesis and delimiter settings.
			keystone = new Keystone(param);
			bBaroon = false;
			eyePopper = new EyePopper(keystone, this);
		}

		/// <summary>
		/// Builds the 16 categories. Entries 0–8 share one name and differ only by tags.
		/// MakeTemplate reads strTags[j] for every j below listWords.Count, so a tagged entry
		/// needs at least as many tags as word lists. The summary tab reads listWords[0..2] of
		/// entry 11, which matches its three tags.
		/// </summary>
		private Keystone.Octagonal[] MakeTemplateParam()
		{
			// Entries are assigned in place without construction, so untagged entries keep strTags
			// null, which MakeTemplate tests.
			Keystone.Octagonal[] tagAlreadyAnswered = new Keystone.Octagonal[16];
			tagAlreadyAnswered[0].strName = "実在馬";
			tagAlreadyAnswered[0].strTags = new string[1];
			tagAlreadyAnswered[0].strTags[0] = "あ";
			tagAlreadyAnswered[1].strName = "実在馬";
			tagAlreadyAnswered[1].strTags = new string[1];
			tagAlreadyAnswered[1].strTags[0] = "か";
			tagAlreadyAnswered[2].strName = "実在馬";
			tagAlreadyAnswered[2].strTags = new string[1];
			tagAlreadyAnswered[2].strTags[0] = "さ";
			tagAlreadyAnswered[3].strName = "実在馬";
			tagAlreadyAnswered[3].strTags = new string[1];
			tagAlreadyAnswered[3].strTags[0] = "た";
			tagAlreadyAnswered[4].strName = "実在馬";
			tagAlreadyAnswered[4].strTags = new string[1];
			tagAlreadyAnswered[4].strTags[0] = "な";
			tagAlreadyAnswered[5].strName = "実在馬";
			tagAlreadyAnswered[5].strTags = new string[1];
			tagAlreadyAnswered[5].strTags[0] = "は";
			tagAlreadyAnswered[6].strName = "実在馬";
			tagAlreadyAnswered[6].strTags = new string[1];
			tagAlreadyAnswered[6].strTags[0] = "ま";
			tagAlreadyAnswered[7].strName = "実在馬";
			tagAlreadyAnswered[7].strTags = new string[2];
			tagAlreadyAnswered[7].strTags[0] = "や";
			tagAlreadyAnswered[7].strTags[1] = "ら";
			tagAlreadyAnswered[8].strName = "実在馬";
			tagAlreadyAnswered[8].strTags = new string[3];
			tagAlreadyAnswered[8].strTags[0] = "わ";
			tagAlreadyAnswered[8].strTags[1] = "ABC";
			tagAlreadyAnswered[8].strTags[2] = "漢字";
			tagAlreadyAnswered[9].strName = "その他馬";
			tagAlreadyAnswered[10].strName = "騎手・調教師";
			tagAlreadyAnswered[11].strName = "その他人物";
			tagAlreadyAnswered[11].strTags = new string[3];
			tagAlreadyAnswered[11].strTags[0] = "実在人物";
			tagAlreadyAnswered[11].strTags[1] = "架空人物";
			tagAlreadyAnswered[11].strTags[2] = "…";
			tagAlreadyAnswered[12].strName = "レース名";
			tagAlreadyAnswered[13].strName = "組織・建造物";
			tagAlreadyAnswered[14].strName = "出版物・作品名";
			tagAlreadyAnswered[15].strName = "その他";
		    return tagAlreadyAnswered;
		}

		public void ThreadUpdateTimer(Object o)
		{
			keystone.Update();
		}

		/// <summary>
		/// Copies this form's icon to the browser window and routes its minimize and close events
		/// to the handlers below.
		/// </summary>
		private void CreateTwinkle(bool bVisible)
		{
			twinkle = Twinie.TwinieMain(args);
			twinkle.Visible = bVisible;
			twinkle.Icon = this.Icon;
			twinkle.SizeChanged += new System.EventHandler(this.twinkle_SizeChanged);
			twinkle.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.twinkle_FormClosed);
		}

		private void twinkle_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// Closing the browser window ends the whole application; the tray icon is hidden first
			// so that it does not linger in the notification area after exit.
			notifyIcon.Visible = false;
			twinkle.Dispose();
			System.Windows.Forms.Application.Exit();
		}

		private void twinkle_SizeChanged(object sender, System.EventArgs e)
		{
			if (twinkle.WindowState == System.Windows.Forms.FormWindowState.Minimized) {
				twinkle.Visible = false;
			}
		}

        private void TenPointSizeChanged(object sender, System.EventArgs e)
        {
            if (WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                Visible = false;
            }
        }

		/// <summary>
		/// The user's closing only hides this window. The process ends through the tray menu's Close,
		/// whose Application.Exit closes it.
		/// </summary>
		private void TenPointClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing) {
				e.Cancel = true;
				Visible = false;
			}
		}

		/// <summary>
		/// The first call creates the browser window visible; later calls show the existing one.
		/// </summary>
		private void ClickRestore(object sender, System.EventArgs e)
		{
			if (twinkle != null) {
				twinkle.Show();
			} else {
				CreateTwinkle(true);
				twinkle.Text = strTitleTwinkleBride;
			}
		}

		private void AddTab(Diesis page)
		{
			tabControl.Controls.Add(page);
		}

		/// <summary>
		/// Rebuilds every tab in a fixed order, so tab indexes match the numbered files that
		/// buttonSaveTemplateFiles writes. When bColoring is set, each category's listNew words are
		/// marked in red.
		/// </summary>
		public void MakeTemplate(bool bColoring)
		{
			this.Show();
			tabControl.Controls.Clear();
			Diesis page;
            Keystone.Octagonal[] allTenPoints = keystone.MakeNextThreadTemplate();
            page = new Diesis("発走委員", "", false);
			page.Contents = keystone.FindTemplateFromTop("発走委員");
			AddTab(page);
			page = new Diesis("重大注意事項", "", false);
			page.Contents = keystone.FindTemplateFromTop("重大注意事項");
			AddTab(page);
			page = new Diesis("裁決委員", "", false);
			page.Contents = keystone.FindTemplateFromTop("裁決委員");
			AddTab(page);
			foreach (Keystone.Octagonal point in allTenPoints)
			{
				// Only 実在馬 entries pass their first tag to the page; the flag records whether the
				// category has any listNew words.
				page = new Diesis(point.strName, (point.strName == "実在馬") ? point.strTags[0] : "", point.listNew.Count > 0);
				for (int j = 0; j < point.listWords.Count; j++)
				{
					// Each tag section wraps after 40 characters per line, or after 70 for the ABC
					// section.
					int textWidthLimit = 40;
					if (point.strTags != null)
					{
						// Tagged sections get a bracketed tag heading, separated from the previous
						// section by a blank line; untagged categories get no heading.
						if (page.Contents.Length > 0)
						{
							page.Contents += "\n\n";
						}
						page.Contents = page.Contents + param.parenthesisLeft + point.strTags[j] + param.parenthesisRight + "\n";
						if (point.strTags[j] == "ABC")
						{
							textWidthLimit = 70;
						}
					}
					string lastWord = string.Empty;
					bool lastWordBreak = false;
					foreach (string word in point.listWords[j])
					{
						if (word.Length != 0)
						{
							if (point.strName == "実在馬" || point.strName == "その他馬")
							{
								// For the two horse categories, a gap in first-character code
								// between consecutive words starts a new line, unless the previous
								// word already ended one. The allowed gap is 2 after a word
								// matching re, 0 in the ABC section and 1 otherwise; e.g. first
								// characters 3 apart break at limit 2, while 2 apart do not.
								if (! lastWordBreak && lastWord.Length > 0)
								{
									int lastWordDiff = word[0] - lastWord[0];
									Regex re = new Regex("^[ハ|ヒ|フ|ヘ|ホ]");
									Match match = re.Match(lastWord);
									int limit;
									if (match.Success)
									{
										limit = 2;
									}
									else if (textWidthLimit == 70)
									{
										limit = 0;
									}
									else
									{
										limit = 1;
									}
									if (lastWordDiff > limit)
									{
										page.Contents = page.Contents + "\n";
									}
								}
							}
							page.Contents = page.Contents + word.Replace("（", "(").Replace("）", ")") + param.strTemplateDelimiter;
							// Only the page's last line is measured; once it passes the limit a
							// newline follows, and lastWordBreak stops the next word from adding a
							// second break.
							if (page.Lines[page.Lines.Length - 1].Length > textWidthLimit)
							{
								page.Contents = page.Contents + "\n";
								lastWordBreak = true;
							}
							else
							{
								lastWordBreak = false;
							}
							lastWord = word;
						}
					}
					// Trim runs first so that a trailing newline does not hide the final
					// delimiter: "A、B、\n" becomes "A、B".
					page.Contents = page.Contents.Trim().TrimEnd(param.strTemplateDelimiter.ToCharArray());
				}
				AddTab(page);
				if (bColoring)
				{
					page.ColoringWords(point.listNew, Color.Red);
				}
			}
			// The tally has one line per category, with per-tag counts for 実在馬 entries, plus a
			// grand total; e.g. tags with 5 and 3 words add 8 to nHitTotal.
			page = new Diesis("集計", "", false);
			{
				int nHitTotal = 0;
				foreach (Keystone.Octagonal point in allTenPoints)
				{
					page.Contents += point.strName;
					if (point.strName == "実在馬") {
						for (int j = 0; j < point.strTags.Length; j++)
						{
							page.Contents = page.Contents + "【" + point.strTags[j] + "】：" + string.Format("{0}頭　", point.listWords[j].Count);
							nHitTotal += point.listWords[j].Count;
						}
					} else if (point.strName == "その他馬") {
						page.Contents += string.Format("：{0}頭", point.listWords[0].Count);
						nHitTotal += point.listWords[0].Count;
					} else if (point.strName == "騎手・調教師") {
						page.Contents += string.Format("：{0}人", point.listWords[0].Count);
						nHitTotal += point.listWords[0].Count;
					} else if (point.strName == "その他人物") {
						int nHitHito = point.listWords[0].Count + point.listWords[1].Count + point.listWords[2].Count;
						page.Contents += string.Format("：{0}人", nHitHito);
						nHitTotal += nHitHito;
					} else {
						page.Contents += string.Format("：{0}", point.listWords[0].Count);
						nHitTotal += point.listWords[0].Count;
					}
					page.Contents += "\n";
				}
				page.Contents += string.Format("\n合計がいしゅつ数：{0}", nHitTotal);
				AddTab(page);

				page = new Diesis("前スレ", "", false);
				page.Contents = keystone.GetTitle() + "\n" + keystone.GetUrl();
				AddTab(page);
			}
		}

		private void ClickUpdate(object sender, System.EventArgs e)
		{
			keystone.Update();
		}

		private void ClickClose(object sender, System.EventArgs e)
		{
			notifyIcon.Visible = false;
			System.Windows.Forms.Application.Exit();
		}

		/// <summary>
		/// Each call starts a new thread, so overlapping updates can show several popups at once; a
		/// disposed form starts none.
		/// </summary>
		private void UpdatePopupForm()
		{
			if (!IsDisposed) {
				System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.PopupForm));
				thread.Start();
			}
		}

		private void ClickNotifyIcon(object sender, System.EventArgs e)
		{
			// The cast assumes the event carries MouseEventArgs; only a left click shows the
			// popup.
			System.Windows.Forms.MouseEventArgs eButton = (System.Windows.Forms.MouseEventArgs) e;
			if (eButton.Button == System.Windows.Forms.MouseButtons.Left) {
				OnThreadUpdated();
			}
		}

		private void DoubleClickNotifyIcon(object sender, System.EventArgs e)
		{
			OnThreadUpdated();
		}

		/// <summary>
		/// Walks the collection backwards and prepends, so posts come out in collection order, each
		/// followed by a blank line; e.g. posts a, b give "a\n\nb\n\n". A null collection yields an
		/// empty string.
		/// </summary>
		private string MakeTextForPopup(Twin.ResSetCollection resSets)
		{
			string msg = "";
			if (resSets == null) {
				return "";
			}
			for (int j = resSets.Count - 1; j >= 0; j--) {
				Twin.ResSet resSet = resSets[j];
				string strResSet = string.Format("[{0}] {1} {2} ID:{3}\n{4}", resSet.Index, resSet.Name, resSet.DateString, resSet.ID, keystone.CleanUpResBody(resSet.Body));
				msg = strResSet + "\n\n" + msg;
			}
			return msg;
		}

		/// <summary>
		/// Fills the strPop fields from Keystone's current state before any popup thread is
		/// started, because that thread reads them.
		/// </summary>
		private void OnThreadUpdated()
		{
			string name = keystone.GetCurrentMasterName();
			strPopHeader = strTitleEyePopper + " - " + name;
			strPopTitle = keystone.GetTitle();
			strPopBody = name + "\n\n" + keystone.GetCurrentMasterBody();
			// The latest poster's type picks the title suffix and the body: the master's name and
			// body, the querist posts, or the audience posts.
			switch (keystone.CheckLatestPoster()) {
				case Keystone.Kris.PTYPE_MASTER:
					strPopTitle += " [Master]";
					strPopBody = name + "\n\n" + keystone.GetCurrentMasterBody();
					break;
				case Keystone.Kris.PTYPE_QUERIST:
					strPopTitle += " [Querist]";
					strPopBody = MakeTextForPopup(keystone.GetCurrentQuerist());
					break;
				default:
					strPopTitle += " [Audience]";
					strPopBody = MakeTextForPopup(keystone.GetCurrentAudience());
					break;
			}
			// bBaroon is never set to true, so the sliding form is what appears.
			if (bBaroon) {
				notifyIcon.Text = strPopHeader;
				notifyIcon.BalloonTipTitle = strPopTitle;
				notifyIcon.BalloonTipText = strPopBody;
				notifyIcon.ShowBalloonTip(2000);
			} else {
				UpdatePopupForm();
			}
		}

		private void PopupForm()
		{
			PopupForm popup = new PopupForm();
			// Starts at the screen's bottom-right corner, outside the visible area, so showing and
			// filling the form does not flash it on screen.
			popup.Location = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
			popup.Show();
			popup.SetText(strPopHeader, strPopTitle, strPopBody);
			// x uses the form's width after SetText; e.g. a 1920×1080 screen and width 360 give x
			// 1560, and the top rises from 1080 to 821.
			int x = Screen.PrimaryScreen.Bounds.Width - popup.Width;
			int y = Screen.PrimaryScreen.Bounds.Height;
			// Slides up one pixel per step with about 1 ms sleep per step. It holds for 2 s, then
			// slides back down the same path and closes. This thread has no message loop, so each
			// step processes the form's messages.
			for (int i = 0; i < popup.Height; i++) {
				Thread.Sleep(1);
				popup.Location = new System.Drawing.Point(x, y - i);
				Application.DoEvents();
			}
			// Holding blocks only this popup thread, not the UI thread.
			Thread.Sleep(2000);
			for (int i = popup.Height - 1; i >= 0; i--) {
				Thread.Sleep(1);
				popup.Location = new System.Drawing.Point(x, y - i);
				Application.DoEvents();
			}
			popup.Close();
		}

		/// <summary>
		/// Writes every tab to a chosen folder; cancelling the dialog leaves path empty and nothing
		/// is saved. Files are named by tab index, so tab 3 becomes 03.txt.
		/// </summary>
		private void buttonSaveTemplateFiles_ButtonClick(object sender, EventArgs e) {
			string path = string.Empty;
			FolderBrowserDialog source = new FolderBrowserDialog();
			source.Description = "テンプレートファイルの出力先";
			source.RootFolder = Environment.SpecialFolder.MyComputer;
			source.SelectedPath = "C:\\";
			source.ShowNewFolderButton = true;
			if (source.ShowDialog() == DialogResult.OK) {
				path = source.SelectedPath;
			}
			source.Dispose();
			if (path == string.Empty) {
				return;
			}
			for (int i = 0; i < tabControl.Controls.Count; i++) {
				Diesis page = (Diesis) tabControl.GetControl(i);
				page.SaveFile(string.Format("{0}\\{1:D2}.txt", path, i));
			}
			MessageBox.Show("テンプレートファイルを出力しました", "K2S.TenPoint", MessageBoxButtons.OK);
		}

		private void buttonCopyToClipboard_ButtonClick(object sender, EventArgs e) {
			// Copies from the last tab to the first with a 100 ms pause between tabs, so the first
			// tab is what stays on the clipboard.
			for (int i = tabControl.Controls.Count - 1; i >= 0; i--) {
				Diesis page = (Diesis) tabControl.GetControl(i);
				page.CopyToClipboard();
				Thread.Sleep(100);
			}
			MessageBox.Show("テンプレートテキストをクリップボードに出力しました", "K2S.TenPoint", MessageBoxButtons.OK);
		}

		private void tabControl_SelectedIndexChanged(object sender, EventArgs e) {
			// The selected page's template goes to the browser's write bar; nothing is posted. While
			// MakeTemplate clears the pages, none is selected.
			Diesis page = tabControl.SelectedTab as Diesis;
			if (page != null) {
				page.SaveBody();
				keystone.GetBrowser().SetResForDockBar(page.GetTemplateAsResSet(), false);
			}
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// The tab control fills the space above the status strip, whose two image-only split
		/// buttons save or copy all tabs; the resources also supply the window icon that
		/// CreateTwinkle copies.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TenPoint));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.buttonSaveTemplateFiles = new System.Windows.Forms.ToolStripSplitButton();
			this.buttonCopyToClipboard = new System.Windows.Forms.ToolStripSplitButton();
			this.statusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(592, 344);
			this.tabControl.TabIndex = 2;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonSaveTemplateFiles,
            this.buttonCopyToClipboard});
			this.statusStrip.Location = new System.Drawing.Point(0, 344);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(592, 22);
			this.statusStrip.TabIndex = 3;
			this.statusStrip.Text = "statusStrip1";
			// 
			// buttonSaveTemplateFiles
			// 
			this.buttonSaveTemplateFiles.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.buttonSaveTemplateFiles.Image = ((System.Drawing.Image)(resources.GetObject("buttonSaveTemplateFiles.Image")));
			this.buttonSaveTemplateFiles.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.buttonSaveTemplateFiles.Name = "buttonSaveTemplateFiles";
			this.buttonSaveTemplateFiles.Size = new System.Drawing.Size(32, 20);
			this.buttonSaveTemplateFiles.Text = "Save Template Files";
			this.buttonSaveTemplateFiles.ButtonClick += new System.EventHandler(this.buttonSaveTemplateFiles_ButtonClick);
			// 
			// buttonCopyToClipboard
			// 
			this.buttonCopyToClipboard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.buttonCopyToClipboard.Image = ((System.Drawing.Image)(resources.GetObject("buttonCopyToClipboard.Image")));
			this.buttonCopyToClipboard.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.buttonCopyToClipboard.Name = "buttonCopyToClipboard";
			this.buttonCopyToClipboard.Size = new System.Drawing.Size(32, 20);
			this.buttonCopyToClipboard.Text = "Copy To Clipboard";
			this.buttonCopyToClipboard.ButtonClick += new System.EventHandler(this.buttonCopyToClipboard_ButtonClick);
			// 
			// TenPoint
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(592, 366);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.statusStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "TenPoint";
			this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.Text = "K2S.TenPoint";
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
