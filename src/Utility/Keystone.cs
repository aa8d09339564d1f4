/*
 * Follows the highest-numbered matching thread on one board through a TwinkleBride browser and
 * sorts its posts by poster role. The board's loading callback picks the thread and opens it. Each
 * completed thread load then finds the latest master post, rebuilds the querist and audience lists
 * back to it, and raises the update delegate when the post count changed. MakeNextThreadTemplate
 * collects word lists from the template posts near the top and from the newest end-marked post.
 * The callbacks and the public calls share the instance fields, and the readers of the thread
 * control expect a load to have completed, which IsThreadOpened reports.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Policy;
using Twin;
using Twin.Forms;

namespace K2S.Utility
{
    public class Keystone
    {
        /// <summary>
        /// State of the one thread being followed: its list and thread controls, the chosen header,
        /// the subject matches found on the board, whether a load has completed, and the post count
        /// seen at the last load.
        /// </summary>
        private struct Kodama
        {
            public ThreadListControl list;
            public ThreadHeader header;
            public ThreadControl ctrl;
            public List<KeyValuePair<int, ThreadHeader>> candidate;
            public bool bOpened;
            public int nResCount;
        }

        /// <summary>
        /// Kind of poster returned by CheckLatestPoster; the shown code never returns
        /// PTYPE_UNKNOWN.
        /// </summary>
        public enum Kris
        {
            PTYPE_UNKNOWN = 0,
            PTYPE_MASTER,
            PTYPE_QUERIST,
            PTYPE_AUDIENCE,
        }

        /// <summary>
        /// One template entry. strName is its main tag and strTags its optional sub-tags. listWords
        /// holds one word list per tag group, listNew the words added from the end-marked post, and
        /// resOrg the post the words came from.
        /// </summary>
        public struct Octagonal
        {
            public string strName;
            public string[] strTags;
            public List<List<string>> listWords;
            public List<string> listNew;
            public ResSet resOrg;
        }

        /// <summary>
        /// Invoked through the thread control's Invoke, so on that control's UI thread, after a
        /// load that changed the post count.
        /// </summary>
        public delegate void OnThreadUpdated();
        private OnThreadUpdated delegateThreadUpdated;
        public OnThreadUpdated DelegateThreadUpdated
        {
            get { return delegateThreadUpdated; }
            set
            {
                if (delegateThreadUpdated != value) {
                    delegateThreadUpdated = value;
                }
            }
        }

        /// <summary>
        /// Settings passed in at construction: the patterns that pick the thread and tell master
        /// from querist by poster name, the board to open, the end-marker name, the template
        /// entries, the tag brackets and delimiters, and how many top posts to search for
        /// templates.
        /// </summary>
        public struct Solonaway
        {
            public string[] args;
            public Regex rexThread;
            public Regex rexMaster;
            public Regex rexQuerist;
            public string strBoardName;
            public string strBoardDomainPath;
            public string strEosName;
            public Octagonal[] tagAlreadyAnswered;
            public string parenthesisLeft;
            public string parenthesisRight;
            public string strTemplateDelimiter;
            public string strResDelimiter;
            public int nMaxTemplateDepth;
        }

        private Solonaway solona;
        private Kodama thread;
        /// <summary>
        /// Latest post whose name matches rexMaster; holds ResSet.Empty until a thread load finds
        /// one.
        /// </summary>
        private ResSet resCurrentMaster;
        /// <summary>
        /// Set only when the latest master post, or the newest post found by GetFinalist, carries
        /// the end-marker name; IsSessionActive compares its Index with the master's.
        /// </summary>
        private ResSet resCurrentFinalist;
        private ResSetCollection resSetsQuerist;
        private ResSetCollection resSetsAudience;
        private Octagonal[] wordsAlreadyAnswered;
        private Regex rexTagFilter;
        private Regex rexTrailerFilter;
        private Regex rexTemplateTagFilter;
        private TwinkleBride twinkle;

        public Keystone(Solonaway param)
        {
            solona = param;
            // Arrays are reference types, so this field and solona.tagAlreadyAnswered are one
            // array, and every entry written through either shows in both.
            wordsAlreadyAnswered = param.tagAlreadyAnswered;

            twinkle = new TwinkleBride(param.args);
            thread = new Kodama();
            // The board opens with OnBoardLoadingCompleted as its callback, which picks and opens
            // the thread; a null list comes back when the board name isn't in the browser's table.
            thread.list = twinkle.OpenBoard(solona.strBoardName, solona.strBoardDomainPath, OnBoardLoadingCompleted);
            thread.candidate = new List<KeyValuePair<int, ThreadHeader>>();

            resCurrentMaster = ResSet.Empty;
            resSetsQuerist = new ResSetCollection();
            resSetsAudience = new ResSetCollection();

            // Removes every HTML tag; the lazy .*? stops at the first >, so "<b>a</b>" loses both
            // tags but keeps a.
            rexTagFilter = new Regex("<.*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            rexTrailerFilter = new Regex("(<br>| )*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            // Finds a bracketed tag at the start of a text, after optional whitespace, and
            // captures the text between the brackets in group 1. The bracket strings are inserted
            // as regex syntax, so with 【 and 】 the text "  【A】 x" yields "A".
            rexTemplateTagFilter = new Regex(string.Format("^\\s*{0}(.*?){1}", solona.parenthesisLeft, solona.parenthesisRight), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            thread.bOpened = false;
        }

        public TwinkleBride GetBrowser()
        {
            return twinkle;
        }

        public bool IsThreadOpened()
        {
            return thread.bOpened;
        }

        /// <summary>
        /// A session counts as active once a thread is open and its latest master post isn't the
        /// one carrying the end marker, compared by Index.
        /// </summary>
        public bool IsSessionActive()
        {
            if (!thread.bOpened) {
                return false;
            }
            if (resCurrentMaster.Index != resCurrentFinalist.Index) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Before a thread has loaded, the call does nothing.
        /// </summary>
        public void Update()
        {
            if (thread.bOpened) {
                thread.ctrl.Reload();
            }
        }

        /// <summary>
        /// Runs only after PickupThread has chosen a header and before the first load completes.
        /// The returned control, which may be null while the load is pending, is kept so later
        /// reloads and reads go through it.
        /// </summary>
        public void OpenThread()
        {
            if ((thread.header != null) && !thread.bOpened) {
                thread.ctrl = twinkle.OpenThread(thread.header, OnThreadLoadingCompleted);
            }
        }

        public string GetTitle()
        {
            return thread.header.Subject;
        }

        public string GetUrl()
        {
            return thread.header.Url;
        }

        /// <summary>
        /// Gives "[Index] name" with markup removed, for example "[57] Tom".
        /// </summary>
        public string GetCurrentMasterName()
        {
            return string.Format("[{0}] {1}", resCurrentMaster.Index, CleanUpResBody(resCurrentMaster.Name));
        }

        public string GetCurrentMasterBody()
        {
            return CleanUpResBody(resCurrentMaster.Body);
        }

        public ResSet GetCurrentMaster()
        {
            return resCurrentMaster;
        }

        public ResSetCollection GetCurrentQuerist()
        {
            return resSetsQuerist;
        }

        public ResSetCollection GetCurrentAudience()
        {
            return resSetsAudience;
        }

        /// <summary>
        /// Compares the newest indexes with a strict &gt;, so a tie never goes to the master and a
        /// querist–audience tie goes to the audience. An empty list counts as 0. For example,
        /// master 120, querist 118 and audience 121 give PTYPE_AUDIENCE.
        /// </summary>
        public Kris CheckLatestPoster()
        {
            int nMaster = resCurrentMaster.Index;
            // Both lists hold the newest post first.
            int nQuerist = (resSetsQuerist.Count > 0) ? resSetsQuerist[0].Index : 0;
            int nAudience = (resSetsAudience.Count > 0) ? resSetsAudience[0].Index : 0;

            if ((nMaster > nQuerist) && (nMaster > nAudience)) {
                return Kris.PTYPE_MASTER;
            }
            if (nQuerist > nAudience) {
                return Kris.PTYPE_QUERIST;
            }
            return Kris.PTYPE_AUDIENCE;
        }

        public string CleanUpResBody(string strBody)
        {
            // The trailer pattern strips any run of <br> tags and spaces at the end. Line breaks
            // become newlines before the remaining tags are removed.
            return rexTagFilter.Replace(rexTrailerFilter.Replace(strBody, "").Replace("<br> ", "\n").Replace("&gt;", ">"), "").Trim();
        }

        /// <summary>
        /// Picking must come first, since OpenThread does nothing until thread.header is set.
        /// </summary>
        private void OnBoardLoadingCompleted()
        {
            PickupThread();
            OpenThread();
        }

        /// <summary>
        /// The master is found before the two lists are built, because both scan back only to the
        /// master's Index. The delegate fires only when the post count differs from the last load;
        /// the first load with any posts always differs from the initial 0.
        /// </summary>
        private void OnThreadLoadingCompleted()
        {
            ReadOnlyResSetCollection resSets = thread.ctrl.ResSets;

            CheckCurrentMaster();
            MakeQueristList();
            MakeAudienceList();
            thread.bOpened = true;
            if (thread.nResCount != resSets.Count) {
                thread.nResCount = resSets.Count;
                thread.ctrl.ScrollTo(resSets.Count);
                if (delegateThreadUpdated != null) {
                    thread.ctrl.Invoke(new MethodInvoker(delegateThreadUpdated));
                }
            }
        }

        /// <summary>
        /// While the board list is still reading and empty, the previous choice is kept. Otherwise
        /// each subject matching rexThread adds its group 1 number, which int.Parse needs to be
        /// digits, and the highest number wins: for subjects numbered 12 and 13, the 13 is chosen.
        /// Numbers not above 0 are never chosen, and a tie keeps the first.
        /// </summary>
        private void PickupThread()
        {
            if (thread.list.IsReading) {
                if (thread.list.Items.Count == 0) {
                    return;
                }
            }
            thread.candidate.Clear();
            foreach (ThreadHeader item in thread.list.Items) {
                Match mat = solona.rexThread.Match(item.Subject);
                if (mat.Success) {
                    thread.candidate.Add(new KeyValuePair<int, ThreadHeader>(int.Parse(mat.Groups[1].Value), item));
                }
            }
            int number = 0;
            foreach (KeyValuePair<int, ThreadHeader> candit in thread.candidate) {
                if (number < candit.Key) {
                    number = candit.Key;
                    thread.header = candit.Value;
                }
            }
        }

        /// <summary>
        /// Scans from the newest post back and stops at the first name matching rexMaster. That
        /// post becomes the master, and also the finalist if its name holds the end marker. With no
        /// match, the previous master stays.
        /// </summary>
        private void CheckCurrentMaster()
        {
            for (int i = thread.ctrl.ResSets.Count - 1; i >= 0; i--) {
                ResSet res = thread.ctrl.ResSets[i];
                Match mat = solona.rexMaster.Match(res.Name);
                if (mat.Success) {
                    resCurrentMaster = res;
                    if (res.Name.Contains(solona.strEosName)) {
                        resCurrentFinalist = res;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Collects, newest first, every post whose name matches rexQuerist, from the last position
        /// down to the position equal to the master's Index.
        /// </summary>
        private void MakeQueristList()
        {
            resSetsQuerist.Clear();
            for (int i = thread.ctrl.ResSets.Count - 1; i >= resCurrentMaster.Index; i--) {
                ResSet res = thread.ctrl.ResSets[i];
                Match mat = solona.rexQuerist.Match(res.Name);
                if (mat.Success) {
                    resSetsQuerist.Add(res);
                }
            }
        }

        /// <summary>
        /// Takes the same range as MakeQueristList but keeps the posts whose names don't match
        /// rexQuerist, so each post in the range lands in exactly one of the two lists.
        /// </summary>
        private void MakeAudienceList()
        {
            resSetsAudience.Clear();
            for (int i = thread.ctrl.ResSets.Count - 1; i >= resCurrentMaster.Index; i--) {
                ResSet res = thread.ctrl.ResSets[i];
                Match mat = solona.rexQuerist.Match(res.Name);
                if (mat.Success == false) {
                    resSetsAudience.Add(res);
                }
            }
        }

        /// <summary>
        /// Returns the cleaned body of the first top post whose name contains name, or an empty
        /// string. One fixed poster name is rewritten to another on res before the check, so a
        /// search for the second name also matches posts under the first.
        /// </summary>
        public string FindTemplateFromTop(string name)
        {
            // The first ten posts, or fewer in a shorter thread.
            for (int i = 0; i < Math.Min(10, thread.ctrl.ResSets.Count); i++) {
                ResSet res = thread.ctrl.ResSets[i];
                if (res.Name.Equals("採血委員")) {
                    res.Name = "裁決委員";
                }
                if (res.Name.Contains(name)) {
                    return CleanUpResBody(res.Body).Trim();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// CheckAlreadyAnsweredWords must run first: it replaces each entry's word lists and clears
        /// listNew, and the end-marked post then adds to them. Each word list is sorted last, and
        /// the shared array itself is returned.
        /// </summary>
        public Octagonal[] MakeNextThreadTemplate()
        {
            CheckAlreadyAnsweredWords(solona.nMaxTemplateDepth);
            AppendFinalistToAlreadyAnsweredWords();

            for (int i = 0; i < wordsAlreadyAnswered.Length; i++) {
                for (int j = 0; j < wordsAlreadyAnswered[i].listWords.Count; j++) {
                    wordsAlreadyAnswered[i].listWords[j].Sort();
                }
            }
            return wordsAlreadyAnswered;
        }

        private ResSet GetFinalist()
        {
            ResSet res = ResSet.Empty;
            // When no post carries the end marker, the empty post is returned, with
            // resCurrentFinalist left unchanged.
            for (int i = thread.ctrl.ResSets.Count - 1; i >= 0; i--) {
                if (thread.ctrl.ResSets[i].Name.Contains(solona.strEosName)) {
                    res = thread.ctrl.ResSets[i];
                    resCurrentFinalist = res;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Octagonal is a struct passed by copy, but listWords and listNew are lists held by
        /// reference, so the additions reach the entry in wordsAlreadyAnswered. A tag equal to
        /// strName fills listWords[0], and a tag equal to strTags[i] fills listWords[i], so
        /// listWords needs a list at that index. Tags matching neither are ignored.
        /// </summary>
        private void AddWordsToList(Octagonal t, string tag, string[] words)
        {
            if (tag == t.strName) {
                foreach (string word in words) {
                    // The length test runs before Trim, so a word of only spaces is added as an
                    // empty string.
                    if (word.Length > 0) {
                        t.listWords[0].Add(word.Trim());
                        t.listNew.Add(word.Trim());
                    }
                }
            }
            else {
                if (t.strTags != null) {
                    for (int i = 0; i < t.strTags.Length; i++) {
                        if (tag == t.strTags[i]) {
                            foreach (string word in words) {
                                if (word.Length > 0) {
                                    t.listWords[i].Add(word.Trim());
                                    t.listNew.Add(word.Trim());
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads lines made of a bracketed tag followed by words from the newest end-marked post,
        /// and hands the words to every entry whose main tag or sub-tag equals that tag. With
        /// delimiter 、 and brackets 【】, the body "【A】x、y\n【B】z" gives A the words x and y, then
        /// gives B the word z.
        /// </summary>
        private void AppendFinalistToAlreadyAnsweredWords()
        {
            ResSet resFinalist = GetFinalist();
            string strBody = CleanUpResBody(resFinalist.Body);
            Regex rexEmptyLines = new Regex("^\\n\\s*\\n");
            Regex splitter = new Regex(solona.strResDelimiter);

            // Parsing stops when a blank line comes next, when no opening bracket is left, or when
            // the text at the bracket isn't a full tag. Each pass cuts strBody past at least the
            // tag, so the loop moves forward.
            while (true) {
                // Without Multiline, ^ anchors only at the start of the remaining text, so only a
                // blank line right after the previous tag line ends the scan.
                Match matEmpty = rexEmptyLines.Match(strBody);
                if (matEmpty.Success) {
                    break;
                }
                int pos = strBody.IndexOf(solona.parenthesisLeft);
                if (pos == -1) {
                    break;
                }
                strBody = strBody.Substring(pos);
                Match mat = rexTemplateTagFilter.Match(strBody);
                if (mat.Success == false) {
                    break;
                }
                string strLeft;
                string name = mat.Groups[1].Value;
                strBody = strBody.Substring(mat.Value.Length);
                // The line break stays at the front of strBody, which lets rexEmptyLines see a
                // blank line that follows.
                if (strBody.Contains("\n")) {
                    strLeft = strBody.Substring(0, strBody.IndexOf("\n"));
                    strBody = strBody.Substring(strLeft.Length);
                }
                else {
                    strLeft = strBody;
                }
                strLeft = strLeft.Trim();
                var words = splitter.Split(strLeft);

                for (int i = 0; i < wordsAlreadyAnswered.Length; i++) {
                    AddWordsToList(wordsAlreadyAnswered[i], name, words);
                }
            }
        }

        /// <summary>
        /// Does nothing when the thread has fewer posts than nDepth. Otherwise each entry, from
        /// last to first, scans the first nDepth posts from position nDepth - 1 down to 0, so the
        /// latest fitting post wins. A fitting post has a name containing strName and, when the
        /// entry has sub-tags, a body that opens with one of them.
        /// </summary>
        private void CheckAlreadyAnsweredWords(int nDepth)
        {
            if (thread.ctrl.ResSets.Count < nDepth) {
                return;
            }

            for (int i = solona.tagAlreadyAnswered.Length - 1; i >= 0; i--) {
                bool bFind = false;

                for (int j = nDepth - 1; j >= 0; j--) {
                    // Before matching, posts with certain fixed names get their name or body
                    // rewritten. The rewrite runs again for each entry; the prefix is guarded by
                    // Contains, so it is added only once.
                    ResSet res = thread.ctrl.ResSets[j];
                    if (res.Name.Equals("その他人物")) {
                        if (res.Body.Contains("実在人物") == false) {
                            res.Body = "【実在人物】 <br>" + res.Body;
                        }
                    }
                    else if (res.Name.Equals("その他馬")) {
                        res.Body = res.Body.Replace("、(男はつらいよ)", "(男はつらいよ)、");
                    }
                    else if (res.Name.Equals("レース名")) {
                        res.Body = res.Body.Replace("記念！！ 韓国馬事会杯", "記念！！、韓国馬事会杯");
                    }
                    else if (res.Name.Equals("その他")) {
                        res.Body = res.Body.Replace("&lt;", "<");
                    }
                    else if (res.Name.Equals("出版物作品名")) {
                        res.Body = res.Body.Replace("出版物作品名", "出版物・作品名");
                    }
                    else if (res.Name.Equals("採血委員")) {
                        if (res.Body.Contains("【実在馬　か】")) {
                            res.Name = "実在馬";
                            res.Body = res.Body.Replace("【実在馬　か】", "【か】");
                        }
                        else if (res.Body.Contains("【あ】")) {
                            res.Name = "実在馬";
                        }
                        else {
                            res.Name = "裁決委員";
                        }
                    }

                    if (res.Name.Contains(solona.tagAlreadyAnswered[i].strName)) {
                        // resOrg keeps res as rewritten above.
                        if ((solona.tagAlreadyAnswered[i].strTags == null) || HasSubTag(solona.tagAlreadyAnswered[i], res.Body)) {
                            wordsAlreadyAnswered[i].listWords = MakeWordList(solona.tagAlreadyAnswered[i], res);
                            wordsAlreadyAnswered[i].listNew = new List<string>();
                            wordsAlreadyAnswered[i].resOrg = res;
                            bFind = true;
                            break;
                        }
                    }
                }
                // An entry with no fitting post aborts with ApplicationException, so
                // MakeNextThreadTemplate never reaches the end-marked post.
                if (bFind == false) {
                    throw new ApplicationException(string.Format("現行スレに{0}のテンプレートが見つかりません", solona.tagAlreadyAnswered[i].strName));
                }
            }
        }

        /// <summary>
        /// Splits one template post into word groups. The leading tag is dropped, line breaks count
        /// as delimiters, and each sub-tag found by HasSubTag at the front closes the current
        /// group. With delimiter 、, the body "a、b\n\nc" becomes "a、b、、c", which yields a and b; the
        /// empty item at the front then ends the list, so c is dropped.
        /// </summary>
        private List<List<string>> MakeWordList(Octagonal tag, ResSet res)
        {
            var data = new List<List<string>>();
            var words = new List<string>();
            string strBody = CleanUpResBody(res.Body).Replace("\n", solona.strTemplateDelimiter);
            string strLeft = solona.parenthesisLeft;
            string strRight = solona.parenthesisRight;

            Match tagMatch = rexTemplateTagFilter.Match(strBody);
            if (tagMatch.Success) {
                strBody = strBody.Substring(tagMatch.Value.Length);
            }

            while (true) {
                // A sub-tag starts a new group only when the entry has sub-tags. An empty group
                // before it is not kept, and the body is cut just past the closing bracket.
                if ((strBody.IndexOf(strLeft) == 0) && (tag.strTags != null) && (HasSubTag(tag, strBody))) {
                    if (words.Count > 0) {
                        data.Add(words);
                        words = new List<string>();
                    }
                    strBody = strBody.Substring(strBody.IndexOf(strRight) + strRight.Length);
                }

                int pos = strBody.IndexOf(solona.strTemplateDelimiter);
                if (pos == -1) {
                    words.Add(strBody.Trim());
                    break;
                }
                if (pos == 0) {
                    break;
                }
                string word = strBody.Substring(0, pos).Trim();
                if (word.Length > 0) {
                    // A word that opens 「 without closing it is widened to later delimiters until
                    // 」 appears, so quoted titles holding the delimiter stay whole. With no later
                    // delimiter, it runs to the end of the body, which ends the list.
                    while (word.Contains("「") && !word.Contains("」")) {
                        pos = strBody.IndexOf(solona.strTemplateDelimiter, pos + 1);
                        if (pos == -1) {
                            word = strBody.Trim();
                            break;
                        }
                        word = strBody.Substring(0, pos).Trim();
                    }
                    words.Add(word);
                    if (pos == -1) {
                        break;
                    }
                }
                else if (strBody.Length == 0) {
                    break;
                }
                strBody = strBody.Substring(pos + solona.strTemplateDelimiter.Length);
            }
            data.Add(words);
            return data;
        }

        /// <summary>
        /// True only when the entry has sub-tags and the text opens, after optional whitespace,
        /// with a bracketed tag whose inner text equals one of them exactly.
        /// </summary>
        private bool HasSubTag(Octagonal tag, string strBody)
        {
            if (tag.strTags == null) {
                return false;
            }
            Match tagMatch = rexTemplateTagFilter.Match(strBody);
            if (tagMatch.Success == false) {
                return false;
            }
            foreach (var subTag in tag.strTags) {
                if (subTag == tagMatch.Groups[1].Value) {
                    return true;
                }
            }
            return false;
        }
    }
}
