// Stand-in for the browser library (Twin.Forms) that K2S embeds, which can't be had here. It does
// the browser's work on a board folder in place of the 2ch servers, with no network:
//   bbstable.txt                    one board a line:  NAME<>URL
//   <host>/<board>/subject.txt      one thread a line: KEY.dat<>SUBJECT (COUNT)
//   <host>/<board>/dat/KEY.dat      one post a line:   NAME<>MAIL<>DATE ID:XXXX<>BODY<>TITLE
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Twin.Forms
{
    public interface ITwinTableControl
    {
        BoardInfo Selected { get; set; }
    }

    public static class Twinie
    {
        /// <summary>A new, hidden browser whose board server is the folder named by args[0].</summary>
        public static Twin2IeBrowser TwinieMain(string[] args)
        {
            return new Twin2IeBrowser(args[0]);
        }
    }

    public class BBSTable
    {
        public List<BoardInfo> Items = new List<BoardInfo>();

        /// <summary>Loads the board list from url, a bbstable.txt.</summary>
        public void OnlineUpdate(string url, object proxy)
        {
            Items.Clear();
            foreach (string line in File.ReadAllLines(url)) {
                string[] field = line.Split(new string[] { "<>" }, StringSplitOptions.None);
                if (field.Length >= 2) {
                    Items.Add(new BoardInfo { Name = field[0], Url = field[1] });
                }
            }
        }

        public BoardInfo FromName(string name, string domainPath)
        {
            return Items.Find(board => board.Name == name && board.Url.Contains(domainPath));
        }
    }

    public class TwinSettings
    {
        public string OnlineUpdateUrl { get; set; }
    }

    public class Twin2IeBrowser : Form, ITwinTableControl
    {
        private string root;
        private Dictionary<string, ThreadControl> threads = new Dictionary<string, ThreadControl>();
        private ThreadControl current;
        private TextBox writeName = new TextBox { Name = "writeName" };
        private TextBox writeMail = new TextBox { Name = "writeMail" };
        private TextBox writeBody = new TextBox { Name = "writeBody" };

        public Twin2IeBrowser(string root)
        {
            this.root = root;
            BBSTable = new BBSTable();
            Settings = new TwinSettings { OnlineUpdateUrl = Path.Combine(root, "bbstable.txt") };
            Text = "Twin stand-in";
            ClientSize = new System.Drawing.Size(640, 480);

            // The write bar: name, mail and body of the post to write.
            writeBody.Multiline = true;
            writeBody.Height = 80;
            foreach (TextBox box in new TextBox[] { writeName, writeMail, writeBody }) {
                box.Dock = DockStyle.Bottom;
                Controls.Add(box);
            }
            // Loads are posted to this window's thread, so its handle is made before it is shown.
            CreateHandle();
        }

        public bool IsOnline { get; set; }
        public BBSTable BBSTable { get; private set; }
        public TwinSettings Settings { get; private set; }
        public object TableInterface { get { return this; } }
        public BoardInfo Selected { get; set; }

        /// <summary>Reads the board's subject.txt; loading completes after this returns.</summary>
        public ThreadListControl ListOpen(BoardInfo board, bool bNewWindow)
        {
            Uri uri = new Uri(board.Url);
            ThreadListControl list = new ThreadListControl();
            BeginInvoke(new MethodInvoker(delegate {
                list.Load(root, uri.Host, uri.AbsolutePath.Trim('/'));
            }));
            return list;
        }

        /// <summary>Opens a thread, http://host/test/read.cgi/board/KEY/, from its dat.</summary>
        public void OpenAddress(string url)
        {
            Uri uri = new Uri(url);
            string[] path = uri.AbsolutePath.Trim('/').Split('/');
            current = new ThreadControl(Path.Combine(root, uri.Host, path[2], "dat", path[3] + ".dat"));
            Controls.Add(current);
            current.BringToFront();
            threads[url] = current;
            current.Reload();
        }

        public ThreadControl FindControl(ThreadHeader header)
        {
            return threads[header.Url];
        }

        /// <summary>Puts the post in the write bar and, with bWrite, posts it to the open thread.</summary>
        public void SetResForDockBar(ResSet res, bool bWrite)
        {
            writeName.Text = res.Name;
            writeMail.Text = res.Email;
            writeBody.Text = res.Body;
            if (bWrite && current != null) {
                current.Write(res);
            }
        }
    }

    public class ThreadListControl
    {
        public delegate void OnLoadingCompleted();

        public ThreadListControl()
        {
            IsReading = true;
            Items = new List<ThreadHeader>();
        }

        public bool IsReading { get; private set; }
        public List<ThreadHeader> Items { get; private set; }
        public OnLoadingCompleted DelegateLoadingCompleted { get; set; }

        internal void Load(string root, string host, string board)
        {
            Regex count = new Regex(@"\s*\(\d+\)$");
            foreach (string line in File.ReadAllLines(Path.Combine(root, host, board, "subject.txt"))) {
                string[] field = line.Split(new string[] { "<>" }, StringSplitOptions.None);
                if (field.Length >= 2) {
                    string key = Path.GetFileNameWithoutExtension(field[0]);
                    Items.Add(new ThreadHeader {
                        Subject = count.Replace(field[1], ""),
                        Url = string.Format("http://{0}/test/read.cgi/{1}/{2}/", host, board, key)
                    });
                }
            }
            IsReading = false;
            if (DelegateLoadingCompleted != null) {
                DelegateLoadingCompleted();
            }
        }
    }

    /// <summary>One open thread: its posts, read from the dat, shown as text.</summary>
    public class ThreadControl : TextBox
    {
        public delegate void OnLoadingCompleted();

        private string dat;
        private List<int> starts = new List<int>();

        internal ThreadControl(string dat)
        {
            this.dat = dat;
            ResSets = new ReadOnlyResSetCollection(new ResSetCollection());
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
            Dock = DockStyle.Fill;
            CreateHandle();
        }

        public ReadOnlyResSetCollection ResSets { get; private set; }
        public OnLoadingCompleted DelegateLoadingCompleted { get; set; }

        /// <summary>Reads the dat again on this control's thread, from any thread.</summary>
        public void Reload()
        {
            if (!IsDisposed) {
                BeginInvoke(new MethodInvoker(Load));
            }
        }

        private void Load()
        {
            ResSetCollection resSets = new ResSetCollection();
            string text = "";
            starts.Clear();
            foreach (string line in File.ReadAllLines(dat)) {
                string[] field = line.Split(new string[] { "<>" }, StringSplitOptions.None);
                if (field.Length < 4) {
                    continue;
                }
                int id = field[2].IndexOf(" ID:");
                string date = (id < 0) ? field[2] : field[2].Substring(0, id);
                ResSet res = new ResSet(resSets.Count + 1, field[0], field[1], date, (id < 0) ? "" : field[2].Substring(id + 4), field[3]);
                resSets.Add(res);
                starts.Add(text.Length);
                text += string.Format("{0} {1} [{2}] {3} ID:{4}\r\n{5}\r\n\r\n", res.Index, res.Name, res.Email, res.DateString, res.ID, res.Body.Replace(" <br> ", "\r\n"));
            }
            ResSets = new ReadOnlyResSetCollection(resSets);
            Text = text;
            if (DelegateLoadingCompleted != null) {
                DelegateLoadingCompleted();
            }
        }

        /// <summary>Scrolls the posts to post number index.</summary>
        public void ScrollTo(int index)
        {
            if (index >= 1 && index <= starts.Count) {
                Select(starts[index - 1], 0);
                ScrollToCaret();
            }
        }

        internal void Write(ResSet res)
        {
            File.AppendAllText(dat, string.Format("{0}<>{1}<>{2:yyyy/MM/dd HH:mm:ss} ID:{3}<>{4}<>\n",
                res.Name, res.Email, DateTime.Now, Environment.UserName, res.Body.Replace("\r\n", " <br> ")));
            Reload();
        }
    }
}
