/*
 * Keeps a tray icon that shows the newest posts of the thread that Keystone follows. A threading
 * timer calls keystone.Update every 15 seconds unless PreventAutoUpdate has switched that off. The
 * constructor gives Popup to Keystone as DelegateThreadUpdated, and tray clicks call Popup as
 * well. Popup picks its text by who posted last and shows it as a balloon or as a PopupForm that
 * slides up at the screen's bottom-right corner.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using Twin;

namespace K2S.Utility
{
	internal class EyePopper
	{
		private NotifyIcon icon;
		private ContextMenuStrip menu;
		private ToolStripMenuItem itemTwinkle;
		private ToolStripMenuItem itemTenPoint;
		private ToolStripMenuItem itemClose;
		private ToolStripMenuItem itemUpdate;

		private String strPopTitle;
		private String strPopHeader;
		private String strPopBody;

		/// <summary>
		/// Only the constructor sets this, and it sets it to false, so Popup takes the sliding-form
		/// path rather than the balloon.
		/// </summary>
		private bool bBaroon;

		public EyePopper ( Keystone keystone, TenPoint tenpoint )
		{
			// tenpoint is stored before InitializeComponent runs, because that method reads it to
			// decide whether the TenPoint menu item exists.
			this.tenpoint = tenpoint;
			// The name too, as InitializeComponent gives it to the icon's tooltip and balloon.
			var fileInfo =  FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			nameEyePopper = strModuleName + " Ver. " + fileInfo.ProductVersion;

			InitializeComponent();

			bBaroon = false;
			bPreventAutoUpdate = false;

			this.keystone = keystone;
			this.keystone.DelegateThreadUpdated = Popup;

			TimerCallback callback = new TimerCallback(ThreadUpdateTimer);
			// A due time of 0 runs the first Update at once on a thread-pool thread, then every
			// 15000 ms after that.
			timerThreadUpdate = new System.Threading.Timer( callback, null, 0, 15000 );
		}

		private static String strModuleName = "K2S.EyePopper";

		private String nameEyePopper;

		private Keystone keystone;
		private TenPoint tenpoint;

		private System.Threading.Timer timerThreadUpdate;

		private bool bPreventAutoUpdate;

		private void InitializeComponent()
		{
			System.ComponentModel.IContainer components = new System.ComponentModel.Container();
			icon = new NotifyIcon(components);
			menu = new ContextMenuStrip(components);
			menu.SuspendLayout();

			itemTwinkle = CreateMenuItem( "TwinkleBride", true, ClickTwinkle );
			if (tenpoint != null) {
				itemTenPoint = CreateMenuItem( "TenPoint", true, ClickTenPoint );
			}
			itemUpdate = CreateMenuItem( "Update", false, ClickUpdate );
			itemClose = CreateMenuItem( "Close", false, ClickClose );

			if (tenpoint != null) {
				menu.Items.AddRange(new ToolStripItem[] { itemTwinkle, itemTenPoint, itemUpdate, itemClose } );
			} else {
				menu.Items.AddRange(new ToolStripItem[] { itemTwinkle, itemUpdate, itemClose } );
			}

			menu.Name = "contextMenuStrip";
			menu.ShowImageMargin = false;
			menu.Size = new System.Drawing.Size( 126, 92);

			icon.BalloonTipText = "Not Checked";
			icon.BalloonTipTitle = nameEyePopper;
			icon.ContextMenuStrip = this.menu;
			icon.Icon = Properties.Resources.keiba2_qa_16x16_sleep;
			icon.Text = nameEyePopper;
			icon.Visible = true;

			icon.MouseClick += new MouseEventHandler( ClickNotifyIcon );
			icon.DoubleClick += new EventHandler( DoubleClickNotifyIcon );

			menu.ResumeLayout();
		}

		/// <summary>
		/// Builds a menu item named "item" plus its text, bold when bBold is true, with onEvent
		/// attached to its Click.
		/// </summary>
		private ToolStripMenuItem CreateMenuItem( String name, bool bBold, EventHandler onEvent )
		{
			ToolStripMenuItem item = new System.Windows.Forms.ToolStripMenuItem();

			item.Font = new System.Drawing.Font( "MS UI Gothic", 9F, bBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			item.Name = "item" + name;
			item.Size = new System.Drawing.Size( 125, 22 );
			item.Text = name;

			item.Click += new EventHandler( onEvent );

			return item;
		}

		private void ThreadUpdateTimer( Object o )
		{
			if (!bPreventAutoUpdate) {
				keystone.Update();
			}
		}

		private void ClickTwinkle( Object sender, System.EventArgs e )
		{
			keystone.GetBrowser().Show(true);
		}

		private void ClickTenPoint( Object sender, System.EventArgs e )
		{
			if (tenpoint != null) {
				tenpoint.Show();
				tenpoint.MakeTemplate(true);
			}
		}

		private void ClickUpdate( Object sender, System.EventArgs e )
		{
			keystone.Update();
		}

		private void ClickClose( Object sender, System.EventArgs e )
		{
			timerThreadUpdate.Dispose();
			keystone.GetBrowser().Dispose();
			// The icon leaves the tray before the exit, or Mono's finalizer looks for a tray that is gone.
			icon.Visible = false;
			icon.Dispose();
			Application.Exit();
		}

		private void ClickNotifyIcon( Object sender, MouseEventArgs ev )
		{
			if (ev.Button == MouseButtons.Left) {
				Popup();
			}
		}

		private void DoubleClickNotifyIcon( Object sender, System.EventArgs e )
		{
			Popup();
		}

		private String MakeTextForPopup( ResSetCollection resSets )
		{
			String s = "";
			if (resSets == null)
				return "";

			// Walking from the last set to the first and prepending each entry keeps the
			// collection's order. With two sets, s ends as set 0, a blank line, set 1, then a
			// blank line.
			for (int i = resSets.Count - 1; i >= 0; i--)
			{
				ResSet res = resSets[i];
				string t = string.Format("[{0}] {1} {2} ID:{3}\n{4}",res.Index,res.Name,res.DateString,res.ID,keystone.CleanUpResBody(res.Body));
				s = t + "\n\n" + s;
			}
			return s;
		}

		private void Popup()
		{
			// Without an open thread nothing happens, not even the icon change.
			if (!keystone.IsThreadOpened()) {
				return;
			}

			if (keystone.IsSessionActive()) {
				icon.Icon = Properties.Resources.keiba2_qa_16x16;
			} else {
				icon.Icon = Properties.Resources.keiba2_qa_16x16_sleep;
			}

			String master = keystone.GetCurrentMasterName();

			strPopHeader = this.nameEyePopper + " - " + master;
			strPopTitle  = keystone.GetTitle();
			strPopBody   = master + "\n\n" + keystone.GetCurrentMasterBody();

			// The master text set above stays as the body only for a master post. Any result other
			// than master or querist is shown as audience.
			switch (keystone.CheckLatestPoster())
			{
				case Keystone.Kris.PTYPE_MASTER:	// while master has posted,

					strPopTitle += " [Master]";
					strPopBody = master + "\n\n" + keystone.GetCurrentMasterBody();
				break;
				case Keystone.Kris.PTYPE_QUERIST:	// while querist has posted,

					strPopTitle += " [Querist]";
					strPopBody = MakeTextForPopup(keystone.GetCurrentQuerist());
				break;
				default:
					strPopTitle += " [Audience]";
					strPopBody = MakeTextForPopup(keystone.GetCurrentAudience());
				break;
			}

			if (bBaroon)
			{
				icon.Text = strPopHeader;
				icon.BalloonTipTitle = strPopTitle;
				icon.BalloonTipText = strPopBody;
				icon.ShowBalloonTip(2000);
			}
			else
			{
				PopupForm();
			}

		}

		private void PopupForm()
		{
			Controls.PopupForm form = new Controls.PopupForm();
			// Placed at the screen's bottom-right corner, just off screen, so it cannot be seen
			// before it starts to rise. x right-aligns it with the screen edge.
			form.Location = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width,Screen.PrimaryScreen.Bounds.Height);
			form.Show();
			form.SetText(strPopHeader,strPopTitle,strPopBody);
			int x = Screen.PrimaryScreen.Bounds.Width - form.Width;
			int y = Screen.PrimaryScreen.Bounds.Height;

			// The form rises one pixel per Thread.Sleep(1), waits 2000 ms, then sinks back and closes.
			// With a 260-pixel-high form, the calling thread is held for at least 260 + 2000 + 260 ms,
			// all the while processing messages: Mono maps, moves and paints the form only then, and
			// the program answers while the notice shows.
			for (int i = 0; i < form.Height; i++)
			{
				Thread.Sleep(1);
				form.Location = new System.Drawing.Point(x,y-i);
				Application.DoEvents();
			}
			for (DateTime hold = DateTime.Now.AddMilliseconds(2000); DateTime.Now < hold; )
			{
				Thread.Sleep(1);
				Application.DoEvents();
			}
			for (int i = form.Height-1; i >= 0; i--)
			{
				Thread.Sleep(1);
				form.Location = new System.Drawing.Point(x,y-i);
				Application.DoEvents();
			}
			// The tray menu's Close, taken while the notice shows, closes it, and Mono's DoEvents then
			// takes the quit message that Application.Exit posts, so the exit is asked for again.
			if (form.IsDisposed) {
				Application.Exit();
			} else {
				form.Close();
			}
		}

		/// <summary>
		/// true stops the timer's automatic Update, false lets it run again; the menu's Update
		/// works either way.
		/// </summary>
		public void PreventAutoUpdate( bool bPrevent )
		{
			bPreventAutoUpdate = bPrevent;
		}
	}
}
