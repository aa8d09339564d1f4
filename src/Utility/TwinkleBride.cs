/*
 * Wraps the browser window that Twinie.TwinieMain builds from the command-line arguments, and
 * hands out its board and thread controls. The window starts hidden; minimizing it, or closing it
 * by the user, hides it again, and Show brings it back. OpenBoard and OpenThread open a board list
 * or a thread page, attach the given loading callback to the returned control, and return null
 * when no control is found.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using Twin;
using Twin.Forms;

namespace K2S.Utility
{
    public class TwinkleBride
    {
        static string strModuleName = "K2S.TwinkleBride";

        private string strTitle;
        Twin2IeBrowser browser;

        public TwinkleBride(string[] args)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(assembly.Location);
            // The window title is prefixed with this module name and the product version read from
            // the assembly's file.
            strTitle = strModuleName + " Ver. " + ver.ProductVersion;
            Create(args);
        }

        private void Create(string[] args)
        {
            this.browser = Twinie.TwinieMain(args);
            this.browser.Visible = false;
            this.browser.Icon = Properties.Resources.keiba2_qa_16x16;
            this.browser.Text = strTitle + " based on " + this.browser.Text;

            this.browser.SizeChanged += new EventHandler(BrowserSizeChanged);
            this.browser.FormClosing += new FormClosingEventHandler(BrowserClosing);
            this.browser.FormClosed += new FormClosedEventHandler(BrowserClosed);
        }

        private void BrowserSizeChanged(object sender, EventArgs e)
        {
            // A minimized window is hidden instead, until Show is called.
            if (browser.WindowState == FormWindowState.Minimized) {
                browser.Visible = false;
            }
        }

        private void BrowserClosing(object sender, FormClosingEventArgs e)
        {
            // The user's closing hides the window too, so that Show brings it back; the program's
            // end closes it.
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                browser.Visible = false;
            }
        }

        /// <summary>
        /// Disposes the browser once it has actually closed, which happens only for closes not made
        /// by the user.
        /// </summary>
        private void BrowserClosed(object sender, FormClosedEventArgs e)
        {
            browser.Dispose();
        }

        public ThreadListControl OpenBoard(string name, string domainPath, ThreadListControl.OnLoadingCompleted onCompleted)
        {
            // The online flag follows the network state. When online and the board table is empty,
            // the table is first filled from the configured update address so the lookup below can
            // succeed.
            browser.IsOnline = NetworkInterface.GetIsNetworkAvailable();
            if (browser.IsOnline && (browser.BBSTable.Items.Count == 0)) {
                browser.BBSTable.OnlineUpdate(browser.Settings.OnlineUpdateUrl, null);
            }

            // An unknown name and domain path give null, which is returned to the caller.
            BoardInfo board = browser.BBSTable.FromName(name, domainPath);
            if (board != null) {
                ITwinTableControl table = (ITwinTableControl)browser.TableInterface;

                // The board is selected in the table before its list opens, and the callback is
                // attached after ListOpen returns.
                table.Selected = board;
                ThreadListControl list = browser.ListOpen(board, false);
                list.DelegateLoadingCompleted = onCompleted;
                return list;
            }
            return null;
        }

        public ThreadControl OpenThread(ThreadHeader header, ThreadControl.OnLoadingCompleted onCompleted)
        {
            browser.OpenAddress(header.Url);
            // The control is looked up right after the address is opened, and the callback is
            // attached to it. While its load is pending, or when it failed, there is none yet.
            ThreadControl tc = browser.FindControl(header);
            if (tc != null) {
                tc.DelegateLoadingCompleted = onCompleted;
            }
            return tc;
        }

        public void SetResForDockBar(ResSet res, bool bWrite)
        {
            browser.SetResForDockBar(res, bWrite);
        }

        /// <summary>
        /// Passing false only hides the window; it is neither closed nor disposed.
        /// </summary>
        public void Show(bool bShow)
        {
            if (bShow) {
                this.browser.Show();
                this.browser.Visible = true;
            }
            else {
                this.browser.Visible = false;
            }
        }

        public void Dispose()
        {
            browser.Dispose();
        }
    }
}
