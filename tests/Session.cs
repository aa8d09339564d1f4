/*
 * Starts the program on a temporary board folder and gives the tests handles to its parts. The
 * constructor writes the board table, the subject list and the dat file before building TenPoint,
 * then reaches Keystone and the tray object through private fields and stops their automatic
 * polling. Append adds posts with running numbers, so each test builds the thread itself. Notice,
 * Pump and Answer drive the message loop, and Get, Call, Click and Descendants reach private
 * members and controls. Dispose closes popups, the icon and the windows, then deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using K2S.Controls;
using K2S.Utility;
using Twin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace K2S.Tests
{
    /// <summary>The program started as Program starts it, on a board folder of the test's own.</summary>
    sealed class Session : IDisposable
    {
        public const string Title = "【審議】質問に答えて競馬125【確定】";
        public const string Key = "1290000300";

        /// <summary>Posts as NAME|BODY: the three fixed pages, then a template post a category.</summary>
        public static readonly string[] Templates = {
            "発走委員|ここは競馬に関するものを当てるスレです。 <br> 次スレは>>950",
            "重大注意事項|質問は一度に一つ",
            "採血委員|出題者の判定が最終です。",
            "実在馬|【あ】 <br> ウオッカ、イナリワン、アパパネ、アドマイヤベガ、アストンマーチャン、アグネスデジタル、アイネスフウジン",
            "実在馬|【か】 <br> カブラヤオー、クロフネ",
            "実在馬|【さ】 <br> サイレンススズカ",
            "実在馬|【た】 <br> タイキシャトル",
            "実在馬|【な】 <br> ナリタブライアン",
            "実在馬|【は】 <br> ハルウララ、パンサラッサ、バンブーメモリー、ヒシアマゾン",
            "実在馬|【ま】 <br> マルゼンスキー",
            "実在馬|【や】 <br> ヤエノムテキ <br> 【ら】 <br> ライスシャワー",
            "実在馬|【わ】 <br> ワークフォース <br> 【ABC】 <br> Cigar、Big Brown、Authentic、Arrogate、American Pharoah、Almond Eye <br> 【漢字】 <br> 神馬",
            "その他馬|「馬なり、1ハロン」、「ゴール前、差し」",
            "騎手・調教師|武豊",
            "その他人物|【実在人物】 <br> 寺山修司、志摩直人 <br> 【架空人物】 <br> みどりのマキバオー <br> 【…】 <br> 謎の予想屋",
            "レース名|有馬記念、日本ダービー、 <br> <br> 宝塚記念",
            "組織・建造物|JRA",
            "出版物・作品名|優駿",
            "その他|蹄鉄",
        };

        /// <summary>The templates, chat up to post 30, a finished question and a new one by the host (33).</summary>
        public static List<string> Standard(params string[] templates)
        {
            // 19 template posts are padded with filler up to 30, so the finished question is post
            // 31, a question is 32 and the host's new question is 33.
            var posts = new List<string>(templates.Length > 0 ? templates : Templates);
            while (posts.Count < 30) {
                posts.Add("名無しさん|保守");
            }
            // The " <br>  <br> " pairs make blank lines, so the 【か】 and 【ら】 lines belong to the
            // answer and 【さ】 ソダシ falls after the list.
            posts.Add("出題者◆A がいしゅつ|正解はハルウララ <br>  <br> 【か】 キタサンブラック　カネヒキリ <br> 【ら】 ロードカナロア <br>  <br> 【さ】 ソダシ");
            posts.Add("質問0|前の問題の質問");
            posts.Add("出題者◆B|第2問です");
            return posts;
        }

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "k2s-" + Guid.NewGuid().ToString("N"));
        public readonly TenPoint Ten;
        public readonly Keystone Keystone;
        public readonly object Tray;
        /// <summary>
        /// The running post number: it sets the post's minute and ID, and post 1 alone carries
        /// Title.
        /// </summary>
        private int posted;

        public Session() : this(Standard(), Title)
        {
        }

        /// <summary>A board 競馬２ whose first subject, key Key, holds posts.</summary>
        public Session(IList<string> posts, params string[] subjects)
        {
            string board = Path.Combine(Folder, "yuzuru.2ch.net", "uma");
            Directory.CreateDirectory(Path.Combine(board, "dat"));
            // Two boards; the 競馬２ entry points at the uma folder that holds the dat file.
            File.WriteAllText(Path.Combine(Folder, "bbstable.txt"), "競馬<>http://yuzuru.2ch.net/keiba/\n競馬２<>http://yuzuru.2ch.net/uma/\n");
            // The first subject gets Key and the rest 12900000 plus their index, each shown with a
            // count of one.
            File.WriteAllLines(Path.Combine(board, "subject.txt"), subjects.Select((s, i) => (i == 0 ? Key : "12900000" + i) + ".dat<>" + s + " (1)"));
            Append(posts.ToArray());
            Ten = new TenPoint(new[] { Folder });
            Keystone = Get<Keystone>(Ten, "keystone");
            // The tray object is held only as object; it is reached through Get and Call.
            Tray = Get<object>(Ten, "eyePopper");
            // The 15 s poll is the tests' to make: each test appends and updates itself.
            Call(Tray, "PreventAutoUpdate", true);
        }

        public string Dat { get { return Path.Combine(Folder, "yuzuru.2ch.net", "uma", "dat", Key + ".dat"); } }
        public Twin2IeBrowser Browser { get { return Get<Twin2IeBrowser>(Keystone.GetBrowser(), "browser"); } }
        public List<Diesis> Pages { get { return Get<TabControl>(Ten, "tabControl").TabPages.Cast<Diesis>().ToList(); } }

        /// <summary>Pumps the message loop until the thread is open.</summary>
        public Session Open()
        {
            Assert.True(Pump(() => Keystone.IsThreadOpened()));
            return this;
        }

        public void Append(params string[] posts)
        {
            // Each line is name, empty mail, date and ID, body and title, split by "<>"; the third
            // post appended gets "20:03:00 ID:id3".
            File.AppendAllLines(Dat, posts.Select(p => {
                string[] field = p.Split('|');
                posted++;
                return string.Format("{0}<><>2010/11/18 20:{1:D2}:00 ID:id{1}<>{2}<>{3}", field[0], posted, field[1], posted == 1 ? Title : "");
            }));
        }

        public void Menu(string name)
        {
            // Menu names map to the tray's private fields named "item" plus the name.
            Get<ToolStripMenuItem>(Tray, "item" + name).PerformClick();
        }

        /// <summary>The longest time the message loop went unanswered during the last Notice.</summary>
        public static TimeSpan Stall;

        /// <summary>
        /// The text of the notice that act pops up, or null, read by a timer while the notice shows;
        /// pumps up to ms until the notice has gone.
        /// </summary>
        public static string Notice(Action act, int ms = 10000)
        {
            // A 20 ms timer records the longest gap between ticks and copies the text of any
            // popup's first control while it shows; then the loop is pumped until text was seen
            // and every popup has gone.
            string text = null;
            DateTime last = DateTime.Now;
            Stall = TimeSpan.Zero;
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (sender, e) => {
                DateTime now = DateTime.Now;
                Stall = (now - last > Stall) ? now - last : Stall;
                last = now;
                foreach (PopupForm popup in Popups()) {
                    text = popup.Controls[0].Text;
                }
            };
            timer.Start();
            try {
                act();
                Pump(() => text != null && Popups().Count == 0, ms);
            }
            finally {
                // The timer is disposed even when act throws, so it never ticks into the next
                // test.
                timer.Dispose();
            }
            return text;
        }

        public static List<PopupForm> Popups()
        {
            return Application.OpenForms.OfType<PopupForm>().ToList();
        }

        public static bool Pump(Func<bool> until, int ms = 10000)
        {
            // Checks until about every 10 ms while handling messages; true as soon as it holds,
            // false once ms have passed, and with 0 it checks only once.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!until()) {
                if (DateTime.Now >= end) {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Runs act while a timer answers each dialog it opens, as answer says.</summary>
        public static void Answer(Action act, Action<Form> answer)
        {
            // A modal dialog runs its own message loop inside act, so a timer on this thread still
            // ticks and answers it.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) => {
                // The forms are copied first because answering one can close it and change
                // OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) {
                    if (form.Modal) {
                        answer(form);
                    }
                }
            };
            timer.Start();
            try {
                act();
            }
            finally {
                timer.Dispose();
            }
        }

        /// <summary>Clicks the button of form whose text is text.</summary>
        public static void Click(Form form, string text)
        {
            foreach (Control c in Descendants(form)) {
                // '&' is dropped so a button shown as "&OK" matches "OK"; if no button matches,
                // nothing is clicked.
                if (c is Button && c.Text.Replace("&", "") == text) {
                    ((Button) c).PerformClick();
                    return;
                }
            }
        }

        public static IEnumerable<Control> Descendants(Control control)
        {
            // Depth-first: each control comes before its children.
            foreach (Control c in control.Controls) {
                yield return c;
                foreach (Control d in Descendants(c)) {
                    yield return d;
                }
            }
        }

        public static T Get<T>(object o, string field)
        {
            // Only private fields declared on o's runtime type are found; an inherited private
            // field is not, and GetValue is then called on null.
            return (T) o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            // Looks up the name alone, so an overloaded method name fails to resolve.
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        public void Dispose()
        {
            // Open popups go first, then the tray icon, so none is left after the test, then the
            // windows, and the folder last.
            foreach (PopupForm popup in Popups()) {
                popup.Dispose();
            }
            Get<NotifyIcon>(Tray, "icon").Dispose();
            Ten.Dispose();
            Browser.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
