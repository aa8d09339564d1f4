/*
 * Drives the whole program through a Session for each feature: opening a thread, popping up
 * notices, the tray icon and menu, the browser, building the template pages, and saving, copying
 * and hiding. Each test builds its own board folder. Each one waits on the message loop through
 * Session.Notice or Session.Pump. Private fields and methods are reached by reflection through
 * Session.Get and Session.Call.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace K2S.Tests
{
    /// <summary>One test for each thing that the README says the program does.</summary>
    public class FeatureTests
    {
        /// <summary>
        /// Every notice text starts with this line.
        /// </summary>
        private const string Header = "K2S.EyePopper Ver. 1.0.0.0 - ";

        [Fact]
        public void Start_OpensTheHighestNumberedMatchingThread()
        {
            // Only the first subject gets Key and a dat file; the other three differ from Title in
            // number or in the bracketed tags, and Title is the one expected to open.
            using (var s = new Session(Session.Standard(), Session.Title, "【審議】質問に答えて競馬99【確定】", "雑談 競馬999【確定】", "【審議】質問に答えて競馬130")) {
                string notice = Session.Notice(() => s.Open());
                Assert.Equal(Session.Title, s.Keystone.GetTitle());
                Assert.Equal("http://yuzuru.2ch.net/test/read.cgi/uma/" + Session.Key + "/", s.Keystone.GetUrl());
                // A notice holds the header with the host's latest post, the title tagged with the
                // post's role, the post's number and name, and its body; post 33 is the host's new
                // question.
                Assert.StartsWith(Header + "[33] 出題者◆B\n" + Session.Title + " [Master]\n[33] 出題者◆B\n\n第2問です", notice);
            }
        }

        [Fact]
        public void Notice_TellsWhoPostedLastAndWhat()
        {
            using (var s = new Session()) {
                s.Open();
                s.Append("質問1|馬ですか？");
                // Post 34 is a question, so it is tagged Querist and shows the date and ID that
                // Append wrote.
                string querist = Session.Notice(() => s.Keystone.Update());
                Assert.Equal(Header + "[33] 出題者◆B\n" + Session.Title + " [Querist]\n[34] 質問1 2010/11/18 20:34:00 ID:id34\n馬ですか？\n\n\n", querist);
                // The notice closes once it has slid away.
                Assert.Empty(Session.Popups());
                s.Append("名無しさん|がんばれ <br> 出題者さん");
                string audience = Session.Notice(() => s.Keystone.Update());
                // A "<br>" becomes a line break, and the space before it stays: "がんばれ \n出題者さん".
                Assert.Equal(Header + "[33] 出題者◆B\n" + Session.Title + " [Audience]\n[35] 名無しさん 2010/11/18 20:35:00 ID:id35\nがんばれ \n出題者さん\n\n\n", audience);
                s.Append("出題者◆B|いいえ");
                // A post by the host is tagged Master and shows no date line.
                Assert.EndsWith(" [Master]\n[36] 出題者◆B\n\nいいえ\n", Session.Notice(() => s.Keystone.Update()));
            }
        }

        [Fact]
        public void TrayIconClick_PopsUpTheNoticeOnceAThreadIsOpen()
        {
            using (var s = new Session()) {
                // The icon's tray window hands each button release to the icon's own OnMouseUp.
                var icon = Session.Get<NotifyIcon>(s.Tray, "icon");
                var left = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                // With 0 ms Pump gives up at once, so only a popup whose text is read while act
                // runs would count; before a thread is open none is expected.
                Assert.Null(Session.Notice(() => Session.Call(icon, "OnMouseUp", left), 0));
                s.Open();
                Assert.Contains("[Master]", Session.Notice(() => Session.Call(icon, "OnMouseUp", left)));
                // The program answers while the notice shows.
                Assert.True(Session.Stall < TimeSpan.FromSeconds(1), Session.Stall.ToString());
                var right = new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0);
                // A right click opens the menu instead of a notice.
                Assert.Null(Session.Notice(() => Session.Call(icon, "OnMouseUp", right), 0));
                var menu = Session.Get<ContextMenuStrip>(s.Tray, "menu");
                Assert.True(menu.Visible);
                menu.Close();
                // The double-click handler is called by reflection with the session as sender.
                Assert.Contains("[Master]", Session.Notice(() => Session.Call(s.Tray, "DoubleClickNotifyIcon", s, EventArgs.Empty)));
            }
        }

        [Fact]
        public void TwinkleBride_ShowsTheBrowser()
        {
            using (var s = new Session().Open()) {
                Assert.False(s.Browser.Visible);
                s.Menu("Twinkle");
                Assert.True(s.Browser.Visible);
                Assert.StartsWith("K2S.TwinkleBride Ver. 1.0.0.0 based on ", s.Browser.Text);
            }
        }

        [Fact]
        public void Update_PicksUpNewPostsAndIsSilentWithoutThem()
        {
            using (var s = new Session().Open()) {
                // With no new post in the dat file, 500 ms pass without any notice.
                Assert.Null(Session.Notice(() => s.Menu("Update"), 500));
                s.Append("質問1|馬ですか？");
                Assert.Contains("[34] 質問1", Session.Notice(() => s.Menu("Update")));
            }
        }

        [Fact]
        public void TenPoint_BuildsTheNextThreadsPages()
        {
            using (var s = new Session().Open()) {
                // Clicking twice must not double the pages; 21 pages are expected either way.
                s.Menu("TenPoint");
                // A second click builds the pages anew.
                s.Menu("TenPoint");
                Assert.True(s.Ten.Visible);
                // 【か】 and 【や】 are marked dirty because the finished question's post adds words to
                // them: キタサンブラック and カネヒキリ to か, and ロードカナロア to ら, which sits in the や post.
                Assert.Equal(new[] { "発走委員", "重大注意事項", "裁決委員", "【あ】", "【か】 *", "【さ】", "【た】", "【な】", "【は】", "【ま】", "【や】 *", "【わ】",
                    "その他馬", "騎手・調教師", "その他人物", "レース名", "組織・建造物", "出版物・作品名", "その他", "集計", "前スレ" }, s.Pages.Select(p => p.Text));
                Assert.Equal("ここは競馬に関するものを当てるスレです。 \n次スレは>>950", s.Pages[0].Contents);
                // Words are sorted with a new line for each leading kana, and the two new words
                // are merged in: カ, キ, ク.
                Assert.Equal("【か】\nカネヒキリ、カブラヤオー、\nキタサンブラック、\nクロフネ", s.Pages[4].Contents);
                Assert.Equal(Session.Title + "\n" + s.Keystone.GetUrl(), s.Pages[20].Contents);
                var box = Session.Get<RichTextBox>(s.Pages[4], "textBox");
                box.Select(box.Text.IndexOf("キタサンブラック"), 8);
                // The new word is coloured red when the pages are built from the menu.
                Assert.Equal(Color.Red, box.SelectionColor);
                // A new word at the start of a page, and a page shorter than ten characters.
                s.Append("出題者◆B がいしゅつ|正解はハミ <br> 【その他】 ハミ");
                Session.Notice(() => s.Keystone.Update());
                s.Menu("TenPoint");
                Assert.Equal("ハミ、蹄鉄", s.Pages[18].Contents);
                box = Session.Get<RichTextBox>(s.Pages[18], "textBox");
                box.Select(0, 2);
                Assert.Equal(Color.Red, box.SelectionColor);
            }
        }

        [Fact]
        public void SaveTemplateFiles_WritesAPageAFileIntoTheChosenFolder()
        {
            using (var s = new Session().Open()) {
                s.Ten.MakeTemplate(true);
                var button = Session.Get<ToolStripSplitButton>(s.Ten, "buttonSaveTemplateFiles");
                string folder = Path.Combine(s.Folder, "out");
                Directory.CreateDirectory(folder);
                // The first dialog is cancelled, so the folder must stay empty.
                Session.Answer(button.PerformButtonClick, form => Session.Click(form, "Cancel"));
                Assert.Empty(Directory.GetFiles(folder));
                Session.Answer(button.PerformButtonClick, form => {
                    // The user opens the file system under My Computer down to the folder, picks it,
                    // and then sees the message that the files are written.
                    var tree = Session.Descendants(form).OfType<TreeView>().FirstOrDefault();
                    // If the dialog has no tree, it is accepted as it stands.
                    if (tree == null) {
                        Session.Click(form, "OK");
                        return;
                    }
                    TreeNode node = tree.Nodes[0].Nodes[0];
                    // The folder's path is split on '/', and each part is expanded and found under
                    // the tree's first node's first child.
                    foreach (string part in folder.Trim('/').Split('/')) {
                        node.Expand();
                        node = node.Nodes.Cast<TreeNode>().First(n => n.Text == part);
                    }
                    tree.SelectedNode = node;
                    Session.Click(form, "OK");
                });
                // One file per page, named by its two-digit index: 00.txt to 20.txt.
                Assert.Equal(Enumerable.Range(0, 21).Select(i => string.Format("{0:D2}.txt", i)), Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                // The file ends with line breaks that the page does not have, so they are trimmed
                // before comparing.
                Assert.Equal(s.Pages[4].Contents, File.ReadAllText(Path.Combine(folder, "04.txt")).TrimEnd('\n'));
            }
        }

        [Fact]
        public void CopyToClipboard_LeavesTheFirstPageThere()
        {
            using (var s = new Session().Open()) {
                s.Ten.MakeTemplate(true);
                Session.Answer(Session.Get<ToolStripSplitButton>(s.Ten, "buttonCopyToClipboard").PerformButtonClick, form => Session.Click(form, "OK"));
                // The clipboard holds the first page's name, a blank line, then its text.
                Assert.Equal("発走委員\n\n" + s.Pages[0].Contents, Clipboard.GetText());
            }
        }

        [Fact]
        public void SelectedPage_GoesToTheBrowsersWriteBar()
        {
            using (var s = new Session().Open()) {
                s.Ten.MakeTemplate(true);
                Session.Get<TabControl>(s.Ten, "tabControl").SelectedIndex = 4;
                // The write bar gets the page's name, here 実在馬, and not the tab's 【か】.
                Assert.Equal("実在馬", s.Browser.Controls["writeName"].Text);
                Assert.Equal("sage", s.Browser.Controls["writeMail"].Text);
                Assert.Equal(s.Pages[4].Contents.Replace("\n", "\r\n"), s.Browser.Controls["writeBody"].Text);
                // Choosing a page leaves the host's post 33 as the current master.
                Assert.Equal(33, s.Keystone.GetCurrentMaster().Index);
            }
        }

        [Fact]
        public void Hiding_ClosingOrMinimisingHidesTheWindows()
        {
            using (var s = new Session().Open()) {
                s.Ten.MakeTemplate(true);
                // Closing hides the window without disposing it, so Show works again.
                s.Ten.Close();
                Assert.False(s.Ten.Visible);
                Assert.False(s.Ten.IsDisposed);
                s.Ten.Show();
                s.Ten.WindowState = FormWindowState.Minimized;
                // Minimising hides the window only after messages are pumped.
                Assert.True(Session.Pump(() => !s.Ten.Visible));
                s.Menu("Twinkle");
                // The user's closing of the browser hides it too, and the tray shows it again.
                s.Browser.Close();
                Assert.False(s.Browser.Visible);
                s.Menu("Twinkle");
                Assert.True(s.Browser.Visible);
                s.Browser.WindowState = FormWindowState.Minimized;
                Assert.True(Session.Pump(() => !s.Browser.Visible));
            }
        }

        [Fact]
        public void Close_DisposesTheBrowserAndEndsTheProgram()
        {
            using (var s = new Session().Open()) {
                s.Ten.MakeTemplate(true);
                // The Close item disposes the browser, hides the tray icon and leaves no form
                // open.
                s.Menu("Close");
                Assert.True(s.Browser.IsDisposed);
                Assert.False(Session.Get<NotifyIcon>(s.Tray, "icon").Visible);
                Assert.Empty(Application.OpenForms.Cast<Form>());
            }
        }
    }
}
