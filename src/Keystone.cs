/*
 * Follows the newest numbered thread in a series on one board and sorts its posts by who wrote
 * them, then builds word lists for the next thread's template. The board is opened in the
 * constructor, and its load callback chooses the highest-numbered matching thread and opens it.
 * The thread-load callback finds the latest master post and splits the later posts into
 * questioners and audience. The getters read what that callback stored, so they only mean
 * something after a load. MakeNextThreadTemplate separately reads the template posts at the top,
 * adds the final post's words, and returns the sorted lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Twin;
using Twin.Forms;
using Twin.ThreadListControl;

namespace K2S
{
	internal class Keystone
	{
		/// <summary>
		/// Status values. The constructor sets stat to STAT_OK, and no other code here assigns or
		/// reads it.
		/// </summary>
		public enum Sanctus
		{
			STAT_UNKNOWN = 0,
			STAT_OK,
			STAT_ERROR,
			STAT_OFFLINE,
			STAT_NOTMODIFIED,
		}

		/// <summary>
		/// Result of CheckLatestPoster, which returns MASTER, QUERIST or AUDIENCE but not UNKNOWN.
		/// </summary>
		public enum Kris
		{
			PTYPE_UNKNOWN = 0,
			PTYPE_MASTER,
			PTYPE_QUERIST,
			PTYPE_AUDIENCE,
		}

		/// <summary>
		/// State of the one thread being followed. candidate holds (series number, header) pairs.
		/// bOpened lets OpenThread run once. nResCount is the post count from the last load and is
		/// used to detect new posts.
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
		/// One template tag. strName is the main post name, and strTags is an optional list of
		/// sub-tags. listWords holds one word list per sub-tag position, and index 0 also serves
		/// the main name.
		/// </summary>
		public struct TenPoint
		{
			public string			strName;
			public string[]			strTags;
			public List<List<string>>	listWords;
		}

		/// <summary>
		/// Settings. Group 1 of rexThread must hold an integer, because int.Parse reads it.
		/// parenthesisLeft and parenthesisRight are put into a regex unescaped, so they are read as
		/// regex syntax.
		/// </summary>
		public struct Solonaway
		{
			public Regex		rexThread;
			public Regex		rexMaster;
			public Regex		rexQuerist;

			public string		strBoardName;
			public string		strBoardDomainPath;
			public string		strEosName;
			public TenPoint[]	tagAlreadyAnswered;
			public string		parenthesisLeft;
			public string		parenthesisRight;
			public string		strTemplateDelimiter;
			public string		strResDelimiter;
			public int		nMaxTemplateDepth;
		}

		public delegate void OnThreadUpdated();
		public OnThreadUpdated DelegateThreadUpdated
		{
			get { return delegateThreadUpdated; }
			// The field is only written when the new delegate differs from the current one.
			set
			{
				if (delegateThreadUpdated != value)
					delegateThreadUpdated = value;
			}
		}
		private OnThreadUpdated delegateThreadUpdated;

		private ResSet							resCurrentFinalist;
		/// <summary>
		/// This is the same array as the settings' tagAlreadyAnswered, since arrays are copied by
		/// reference. Writing listWords here also changes the caller's array.
		/// </summary>
		private TenPoint[]						wordsAlreadyAnswered;

		private Sanctus							stat;
		private Solonaway						solona;
		private Kodama							thread;
		private ResSet							resCurrentMaster;
		private ResSetCollection					resSetsQuerist;
		private ResSetCollection					resSetsAudience;

		private Regex							rexTagFilter;
		private Regex							rexTrailerFilter;
		private Regex							rexTemplateTagFilter;

		public Keystone(Solonaway param)
		{
			stat = Sanctus.STAT_OK;
			solona = param;
			wordsAlreadyAnswered = param.tagAlreadyAnswered;

			thread = new Kodama();
			// OnBoardLoadingCompleted is passed as the callback that picks and opens the thread.
			thread.list = Twinie.OpenBoard(solona.strBoardName, solona.strBoardDomainPath, OnBoardLoadingCompleted);
			thread.candidate = new List<KeyValuePair<int, ThreadHeader>>();
			resCurrentMaster = ResSet.Empty;
			resSetsQuerist = new ResSetCollection();
			resSetsAudience = new ResSetCollection();

			// The lazy match removes each HTML tag on its own rather than everything between the
			// first "<" and the last ">".
			rexTagFilter = new Regex("<.*?>", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			rexTrailerFilter = new Regex("(<br>| )*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			// Matches optional leading whitespace and then one bracketed tag, and captures the tag
			// text in group 1. For example, with 【 and 】 the text " 【あ】 x" captures あ.
			rexTemplateTagFilter = new Regex(string.Format("^\\s*{0}(.*?){1}", solona.parenthesisLeft, solona.parenthesisRight), RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
		}

		public void Update()
		{
			// Does nothing until OpenThread has run. The reload leads back to
			// OnThreadLoadingCompleted.
			if (thread.bOpened)
				thread.ctrl.Reload();
		}

		private void OnBoardLoadingCompleted()
		{
			PickupThread();
			OpenThread();
		}

		public void OpenThread()
		{
			// Once a thread is open, this never switches to a newer one, because bOpened stays
			// true.
			if (thread.header != null && thread.bOpened == false)
			{
				thread.ctrl = Twinie.OpenThread(thread.header, OnThreadLoadingCompleted);
				thread.bOpened = true;
			}
		}

		private void OnThreadLoadingCompleted()
		{
			ReadOnlyResSetCollection resSetCollection = thread.ctrl.ResSets;

			// The master must be found first, because both list builders stop at its Index.
			CheckCurrentMaster();
			MakeQueristList();
			MakeAudienceList();

			// The view scrolls and the delegate runs only when the post count changed. The
			// delegate runs through the control's Invoke.
			if (thread.nResCount != resSetCollection.Count)
			{
				thread.nResCount = resSetCollection.Count;
				thread.ctrl.ScrollTo(resSetCollection.Count);

				if (delegateThreadUpdated != null)
					thread.ctrl.Invoke(new MethodInvoker(delegateThreadUpdated));
			}
		}

		private void PickupThread()
		{
			// Returns early while the board is still reading and has no items yet.
			if (thread.list.IsReading && thread.list.Items.Count == 0)
				return;

			thread.candidate.Clear();
			{
				foreach (ThreadHeader header in thread.list.Items)
				{
					Match m = solona.rexThread.Match(header.Subject);
					if (m.Success)
					{
						// int.Parse throws if group 1 is not an integer.
						thread.candidate.Add(new KeyValuePair<int, ThreadHeader>(int.Parse(m.Groups[1].Value), header));
					}
				}
			}
			{
				// Keeps the largest positive number, and on a tie the first one seen. For example,
				// subjects numbered 12 and 13 choose the header of 13. If nothing is above 0,
				// thread.header keeps its earlier value.
				int n = 0;
				foreach (KeyValuePair<int, ThreadHeader> pair in thread.candidate)
				{
					if (n < pair.Key)
					{
						n = pair.Key;
						thread.header = pair.Value;
					}
				}
			}
		}

		private void CheckCurrentMaster()
		{
			// Scans from the newest post, so the latest matching post wins. If no name matches,
			// the previous master stays.
			for (int nIndex = thread.ctrl.ResSets.Count - 1; nIndex >= 0  ; nIndex--)
			{
				ResSet resSet = thread.ctrl.ResSets[nIndex];
				Match m = solona.rexMaster.Match(resSet.Name);
				if (m.Success)
				{
					resCurrentMaster = resSet;
					break;
				}
			}
		}

		private void MakeQueristList()
		{
			resSetsQuerist.Clear();

			// Walks from the last position down to the master's Index, inclusive, so the
			// collection holds newest posts first.
			for (int nIndex = thread.ctrl.ResSets.Count - 1; nIndex >= resCurrentMaster.Index; nIndex--)
			{
				ResSet resSet = thread.ctrl.ResSets[nIndex];
				Match m = solona.rexQuerist.Match(resSet.Name);
				if (m.Success)
				{
					resSetsQuerist.Add(resSet);
				}
			}
		}

		private void MakeAudienceList()
		{
			resSetsAudience.Clear();
			// Takes every post in the same range whose name fails rexQuerist. This includes the
			// master post itself when its name does not match rexQuerist.
			for (int nIndex = thread.ctrl.ResSets.Count - 1; nIndex >= resCurrentMaster.Index; nIndex--)
			{
				ResSet resSet = thread.ctrl.ResSets[nIndex];
				Match m = solona.rexQuerist.Match(resSet.Name);
				if (!m.Success)
				{
					resSetsAudience.Add(resSet);
				}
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

		public string GetCurrentMasterName()
		{
			return string.Format("[{0}] {1}", resCurrentMaster.Index, resCurrentMaster.Name);
		}

		public string GetCurrentMasterBody()
		{
			return CleanUpResBody(resCurrentMaster.Body);
		}

		public ResSet GetCurrentMaster()
		{
			return resCurrentMaster;
		}

		/// <summary>
		/// Returns the live collection, which the next load clears and refills.
		/// </summary>
		public ResSetCollection GetCurrentQuerist()
		{
			return resSetsQuerist;
		}

		public ResSetCollection GetCurrentAudience()
		{
			return resSetsAudience;
		}

		public Kris CheckLatestPoster()
		{
			int nMasterIndex = resCurrentMaster.Index;
			// An empty list counts as index 0, so a master with a positive index beats empty
			// lists. A tie between questioners and audience goes to audience. Both lists hold the
			// newest post first.
			int nQuerist = resSetsQuerist.Count == 0 ? 0 : resSetsQuerist[0].Index;
			int nAudience = resSetsAudience.Count == 0 ? 0 : resSetsAudience[0].Index;

			// Example: master 30, questioners 28 and audience 31 give AUDIENCE, because 30 does
			// not beat 31 and 28 does not beat 31.
			if (nMasterIndex > nQuerist && nMasterIndex > nAudience)
				return Kris.PTYPE_MASTER;
			else if (nQuerist > nAudience)
				return Kris.PTYPE_QUERIST;
			else
				return Kris.PTYPE_AUDIENCE;
		}

		public string CleanUpResBody(string strBody)
		{
			// Trailing <br> and spaces are removed first, then "<br> " becomes a newline, "&gt;"
			// becomes ">", other tags are removed, and the result is trimmed. For example, "a <br>
			// b <br> " becomes "a \nb".
			return rexTagFilter.Replace(rexTrailerFilter.Replace(strBody, "").Replace("<br> ", "\n").Replace("&gt;", ">"), "").Trim();
		}

		public string FindTemplateFromTop(string name)
		{
			// This reads posts 0 to 9, or fewer in a shorter thread.
			for (int nIndex = 0; nIndex < Math.Min(10, thread.ctrl.ResSets.Count) ; nIndex++)
			{
				ResSet resSet = thread.ctrl.ResSets[nIndex];

				// One exact post name is rewritten to another before the match, so a search for
				// the second name also finds this post.
				if (resSet.Name.Equals("採血委員"))
					resSet.Name = "裁決委員";

				if (resSet.Name.Contains(name))
					return CleanUpResBody(resSet.Body).Trim();
			}

			return string.Empty;
		}

		public TenPoint[] MakeNextThreadTemplate()
		{
			// The steps run in order: the lists are replaced from the top template posts, the
			// final post's words are appended, and then each list is sorted. If the thread has
			// fewer posts than nMaxTemplateDepth, the first step keeps the old lists, so a
			// repeated call appends the final post's words again.
			CheckAlreadyAnsweredWords(solona.nMaxTemplateDepth);

			InsertFinalistToAlreadyAnsweredWords();

			for (int nIndex = 0; nIndex < wordsAlreadyAnswered.Length; nIndex++)
				for (int nIndex2 = 0; nIndex2 < wordsAlreadyAnswered[nIndex].listWords.Count; nIndex2++)
					wordsAlreadyAnswered[nIndex].listWords[nIndex2].Sort();

			return wordsAlreadyAnswered;
		}

		private ResSet GetFinalist()
		{
			ResSet resSetFinalist = ResSet.Empty;

			// If no post name contains strEosName, the empty post is returned, and
			// resCurrentFinalist keeps its earlier value.
			for (int nIndex = thread.ctrl.ResSets.Count - 1; nIndex >= 0; nIndex--)
			{
				// Picks the newest post whose name contains strEosName.
				if (thread.ctrl.ResSets[nIndex].Name.Contains(solona.strEosName))
				{
					resSetFinalist = thread.ctrl.ResSets[nIndex];
					resCurrentFinalist = resSetFinalist;
					break;
				}
			}

			return resSetFinalist;
		}

		private void InsertFinalistToAlreadyAnsweredWords()
		{
			// ファイナリストレスの出題文を処理済みの出題文に含める
			ResSet resSetFinalist = GetFinalist();
			string strBody = CleanUpResBody(resSetFinalist.Body);

			// Matches when the remaining text begins with a blank line. Each pass leaves the text
			// starting at the newline that ended the words it just took.
			Regex rexFilter = new Regex(@"^\n\s*\n");
			Regex rexWords = new Regex(solona.strResDelimiter);

			while (true)
			{
				// 空白行が続いたら終了
				Match m = rexFilter.Match(strBody);
				if (m.Success == true)
					return;

				// 左括弧までスキップ
				int nLeft = strBody.IndexOf(solona.parenthesisLeft);
				if (nLeft == -1)
					return;

				// Any text before the next left bracket is skipped.
				strBody = strBody.Substring(nLeft);

				m = rexTemplateTagFilter.Match(strBody);
				if (m.Success == false)
					return;

				// Example: with 【 and 】 and a comma delimiter, the line "【A】 x, y" gives tag A and
				// the words "x" and " y".
				string strTag = m.Groups[1].Value;
				strBody = strBody.Substring(m.Value.Length);

				// wordを抜く
				string strWords;
				if (strBody.Contains("\n"))
				{
					strWords = strBody.Substring(0, strBody.IndexOf("\n"));
					strBody = strBody.Substring(strWords.Length);
				}
				else
				{
					strWords = strBody;
				}
				strWords = strWords.Trim();

				string[] strArray = rexWords.Split(strWords);

				// wordsAlreadyAnswered(テンポイント)にwordを入れる
				for (int nIndex = 0; nIndex < wordsAlreadyAnswered.Length; nIndex++)
				{
					if (strTag == wordsAlreadyAnswered[nIndex].strName)
					{
						foreach (string w in strArray)
							wordsAlreadyAnswered[nIndex].listWords[0].Add(w);

						break;
					}
					else if (wordsAlreadyAnswered[nIndex].strTags != null)
					{
						for (int nDim = 0; nDim < wordsAlreadyAnswered[nIndex].strTags.Length; nDim++)
						{
							if (strTag == wordsAlreadyAnswered[nIndex].strTags[nDim])
							{
								foreach (string w in strArray)
									wordsAlreadyAnswered[nIndex].listWords[nDim].Add(w.Trim());

								break;
							}
						}
					}
				}
			}
		}

		private void CheckAlreadyAnsweredWords(int nDepth)
		{
			// With fewer posts than nDepth, every existing list stays as it is.
			if (thread.ctrl.ResSets.Count < nDepth)
				// 現行スレのテンプレートレスが解答者用出題文レスに規定数よりも少ないことが
				// 確定してしまったので
				return;

			/*
			 * 現行スレから出題文を集める
			 * ファイナリストレス以前(nDepthが指す位置)から、テンポイント(solona.tagAlreadyAnswered)の要素の上から順にレス名をキーとして探す
			 * テンポイントのタグにマッチしたらそれを出題文に使用したと判定する（要素のstrTagsを探すのはHasSubTag()に判定させる）
			 */
			for (int nTagIndex = solona.tagAlreadyAnswered.Length - 1 ; nTagIndex >= 0 ; nTagIndex--)
			{
				// テンポイントに置く前に、タグを足す必要のある場合は事前に足しておく
				bool bPassed = false;
				// Scans the top nDepth posts from the deepest upward, so the latest matching post
				// among them is used. Before matching, fixed text replacements patch certain post
				// names and bodies.
				for (int nIndex = nDepth - 1 ; nIndex >= 0 ; nIndex--)
				{
					ResSet resSet = thread.ctrl.ResSets[nIndex];

					if (resSet.Name.Equals("その他人物") && !resSet.Body.Contains("実在人物"))
					{
						resSet.Body = "【実在人物】 <br>" + resSet.Body;
					}
					else if (resSet.Name.Equals("その他馬"))
					{
						resSet.Body = resSet.Body.Replace("、(男はつらいよ)", "(男はつらいよ)、");
					}
					else if (resSet.Name.Equals("レース名"))
					{
						resSet.Body = resSet.Body.Replace("記念！！ 韓国馬事会杯", "記念！！、韓国馬事会杯");
					}
					else if (resSet.Name.Equals("その他"))
					{
						// 大喧嘩記念islandの「ふ」タグが<dan>で囲まれてるとき
						resSet.Body = resSet.Body.Replace("&lt;", "<");
					}
					else if (resSet.Name.Equals("出版物作品名"))
					{
						// 完全に反乱
						resSet.Body = resSet.Body.Replace("出版物作品名", "出版物・作品名");
					}
					else if (resSet.Name.Equals("採血委員"))
					{
						if (resSet.Body.Contains("【実在馬　か】"))
						{
							resSet.Name = "実在馬";
							resSet.Body = resSet.Body.Replace("【実在馬　か】", "【か】");
						}
						else if (resSet.Body.Contains("【あ】"))
						{
							resSet.Name = "実在馬";
						}
						else
						{
							// 予防
							resSet.Name = "裁決委員";
						}
					}

					if (resSet.Name.Contains(solona.tagAlreadyAnswered[nTagIndex].strName))
					{
						// A post counts when its name contains the tag's name and either the tag
						// has no sub-tags or the post's leading tag is one of them.
						if (solona.tagAlreadyAnswered[nTagIndex].strTags == null || HasSubTag(solona.tagAlreadyAnswered[nTagIndex], resSet.Body))
						{
							wordsAlreadyAnswered[nTagIndex].listWords = MakeWordList(solona.tagAlreadyAnswered[nTagIndex], resSet);
							bPassed = true;
							break;
						}
					}
				}

				if (bPassed == false)
				{
					// Tags are processed from the last index down, so the tags after the missing
					// one have already been replaced when this throws.
					throw new ApplicationException(string.Format("現行スレに{0}のテンプレートが見つかりません", solona.tagAlreadyAnswered[nTagIndex].strName));
				}
			}
		}

		private List<List<string>> MakeWordList(TenPoint tag, ResSet res)
		{
			List<List<string>> listWord = new List<List<string>>();
			List<string> strList = new List<string>();

			// Newlines become strTemplateDelimiter so that line breaks and delimiters split words
			// the same way. The leading tag is then removed once without checking it.
			string strBody = CleanUpResBody(res.Body).Replace("\n", solona.strTemplateDelimiter);
			string strLP = solona.parenthesisLeft;
			string strRP = solona.parenthesisRight;

			Match m = rexTemplateTagFilter.Match(strBody);
			if (m.Success == true)
				strBody = strBody.Substring(m.Value.Length);

			while (true)
			{
				// A sub-tag at the very start closes the current list if it is not empty and
				// starts a new one. For example, with a 、 delimiter, "a、b、【い】c", where い is a
				// sub-tag, gives [[a,b],[c]].
				if (strBody.IndexOf(strLP) == 0 && tag.strTags != null && HasSubTag(tag, strBody))
				{
					if (strList.Count > 0)
					{
						listWord.Add(strList);
						strList = new List<string>();
					}
					strBody = strBody.Substring(strBody.IndexOf(strRP) + strRP.Length);
				}

				int nEOL = strBody.IndexOf(solona.strTemplateDelimiter);

				if (nEOL == -1)
				{
					strList.Add(strBody.Trim());
					break;
				}
				else if (nEOL == 0)
				{
					break;	// EOL
				}
				else
				{
					string strWord = strBody.Substring(0, nEOL).Trim();

					// Whitespace-only segments are skipped.
					if (strWord.Length > 0)
					{
						// A word that opens 「 without closing it is extended across further
						// delimiters until a line holds the closing 」. With no further delimiter,
						// it runs to the end of the body, which ends the list.
						while (strWord.Contains("「") && !strWord.Contains("」"))
						{
							// 連想する場合が出てくるので
							nEOL = strBody.IndexOf(solona.strTemplateDelimiter, nEOL + 1);
							if (nEOL == -1)
							{
								strWord = strBody.Trim();
								break;
							}
							strWord = strBody.Substring(0, nEOL).Trim();
						}
						strList.Add(strWord);
						if (nEOL == -1)
							break;
					}
					else if (strBody.Length == 0)
					{
						break;
					}
				}
				strBody = strBody.Substring(nEOL + solona.strTemplateDelimiter.Length);
			}

			// The last list is always added, even if it is empty, so the result holds at least one
			// list.
			listWord.Add(strList);

			return listWord;
		}

		private bool HasSubTag(TenPoint tag, string strBody)
		{
			// strBodyにサブタグが付いてるか確認するだけなのでstrBodyは無加工で
			if (tag.strTags == null)
				return false;

			// Only the first bracketed tag, after optional whitespace, is compared, and it must
			// equal one of strTags exactly.
			Match m = rexTemplateTagFilter.Match(strBody);
			if (m.Success == false)
				return false;

			foreach (string s in tag.strTags)
			{
				if (s == m.Groups[1].Value)
					return true;
			}

			return false;
		}
	}
}
