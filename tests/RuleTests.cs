/*
 * Checks the rules beneath the features against the standard board. These cover which thread
 * Keystone opens, and how it splits posts after the host's latest post into querist and audience
 * lists. They also cover how it cleans post text and finds template posts, and how it groups
 * template words. Finally they check how TenPoint lays out and counts the pages.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using K2S.Utility;
using Xunit;

namespace K2S.Tests
{
    /// <summary>The rules those features rest on: Keystone's picks, lists and template words, and TenPoint's pages.</summary>
    public class RuleTests
    {
        [Fact]
        public void ThreadPick_NoMatchingTitleOpensNothing()
        {
            // Neither subject matches Title's form, so for a whole second no thread opens and no
            // session is active.
            using (var s = new Session(Session.Standard(), "雑談 競馬999【確定】", "【審議】質問に答えて競馬130")) {
                Assert.False(Session.Pump(() => s.Keystone.IsThreadOpened(), 1000));
                Assert.False(s.Keystone.IsSessionActive());
            }
        }

        [Fact]
        public void Lists_AreCutAtTheHostsPost_AndTheNoticeGivesTheNewestFirst()
        {
            using (var s = new Session().Open()) {
                // Right after opening, no post follows the host's post 33, so both lists are
                // empty.
                Assert.Empty(s.Keystone.GetCurrentQuerist());
                Assert.Empty(s.Keystone.GetCurrentAudience());
                s.Append("質問1|一つ目", "名無しさん|わくわく", "確定|二つ目");
                string notice = Session.Notice(() => s.Keystone.Update());
                // Posts 34 and 36 count as questions, 36 first; the name 確定 does not make a post
                // audience.
                Assert.Equal(new[] { 36, 34 }, s.Keystone.GetCurrentQuerist().Select(r => r.Index));
                Assert.Equal(new[] { 35 }, s.Keystone.GetCurrentAudience().Select(r => r.Index));
                // In the notice the questions run newest first, each followed by a blank line.
                Assert.EndsWith(" [Querist]\n[36] 確定 2010/11/18 20:36:00 ID:id36\n二つ目\n\n[34] 質問1 2010/11/18 20:34:00 ID:id34\n一つ目\n\n\n", notice);
            }
        }

        [Fact]
        public void Session_IsActiveUntilTheHostsLatestPostIsTheFinalists()
        {
            using (var s = new Session()) {
                Assert.False(s.Keystone.IsSessionActive());
                s.Open();
                Assert.True(s.Keystone.IsSessionActive());
                // A post by the host marked がいしゅつ ends the session.
                s.Append("出題者◆B がいしゅつ|正解は蹄鉄");
                Session.Notice(() => s.Keystone.Update());
                Assert.False(s.Keystone.IsSessionActive());
            }
        }

        [Fact]
        public void Text_TrailingBreaksAndTagsGo_AndTheJudgesPostIsFoundUnderItsOtherName()
        {
            using (var s = new Session().Open()) {
                // Trailing breaks go, tags are removed, "&gt;" becomes ">", and each inner "<br>"
                // becomes a break that keeps the space before it.
                Assert.Equal("Big Brown \nB>Cigar", s.Keystone.CleanUpResBody("Big Brown <br> B&gt;<a href=\"x\">Cigar</a> <br> <br> "));
                // In Templates this post is named 採血委員, yet the lookup by 裁決委員 finds it; an
                // unknown name gives "".
                Assert.Equal("出題者の判定が最終です。", s.Keystone.FindTemplateFromTop("裁決委員"));
                Assert.Equal("", s.Keystone.FindTemplateFromTop("出題者"));
            }
        }

        [Fact]
        public void TemplateWords_GroupedBySubTag_WithTheFinalistsWordsAddedAndSorted()
        {
            using (var s = new Session().Open()) {
                var points = s.Keystone.MakeNextThreadTemplate();
                // Index 1 is the か post: its words are sorted together with the new ones, and
                // listNew keeps the order of the finished question's post.
                Assert.Equal(new[] { "カネヒキリ", "カブラヤオー", "キタサンブラック", "クロフネ" }, points[1].listWords.Single());
                Assert.Equal(new[] { "キタサンブラック", "カネヒキリ" }, points[1].listNew);
                // The finalist's blank line ends its tagged lines.
                Assert.Equal(new[] { "サイレンススズカ" }, points[2].listWords.Single());
                // The や post holds two lists; the second, ら, gains ロードカナロア.
                Assert.Equal(new[] { "ヤエノムテキ", "|", "ライスシャワー", "ロードカナロア" }, points[7].listWords.SelectMany(l => l.Concat(new[] { "|" })).Take(4));
                Assert.Equal(new[] { "ロードカナロア" }, points[7].listNew);
                Assert.Equal(3, points[8].listWords.Count);
                // Index 11 splits into its three sub-tags, with 2, 1 and 1 words.
                Assert.Equal(new[] { 2, 1, 1 }, points[11].listWords.Select(l => l.Count));
                // Quoted words keep their inner 、 and stay whole.
                Assert.Equal(new[] { "「ゴール前、差し」", "「馬なり、1ハロン」" }, points[9].listWords[0].OrderBy(w => w, StringComparer.Ordinal));
                // A blank line ends a list.
                Assert.DoesNotContain("宝塚記念", points[12].listWords[0]);
                // "有馬記念、日本ダービー、 <br> <br> 宝塚記念" gives two words, because the blank line ends the
                // list.
                Assert.Equal(2, points[12].listWords[0].Count);
            }
        }

        [Fact]
        public void TemplateWords_ACategoryWithoutItsTemplatePostStopsTheBuild()
        {
            using (var s = new Session(Session.Standard(Session.Templates.Where(p => !p.StartsWith("レース名")).ToArray()), Session.Title).Open()) {
                var e = Assert.Throws<ApplicationException>(() => s.Ten.MakeTemplate(true));
                // A missing category post stops the build with this message.
                Assert.Equal("現行スレにレース名のテンプレートが見つかりません", e.Message);
            }
        }

        [Fact]
        public void TemplateWords_FewerPostsThanTheDepthLoadNothing_AndFewerThanTenAreSearched()
        {
            using (var s = new Session(Session.Templates.Take(9).ToList(), Session.Title).Open()) {
                Session.Call(s.Keystone, "CheckAlreadyAnsweredWords", 30);
                // With 9 posts and a depth of 30, no category gets a word list.
                Assert.All(Session.Get<Keystone.Octagonal[]>(s.Keystone, "wordsAlreadyAnswered"), p => Assert.Null(p.listWords));
                // The その他 post is not among the first 9, so the search finds nothing.
                Assert.Equal("", s.Keystone.FindTemplateFromTop("その他"));
            }
        }

        [Fact]
        public void Pages_WrapAndBreakByLeadingLetter_AndTheSummaryCounts()
        {
            using (var s = new Session().Open()) {
                s.Ten.MakeTemplate(false);
                var pages = s.Pages;
                // In each page, names with the same leading kana share a line, and the lines
                // follow kana order.
                Assert.Equal("【あ】\nアイネスフウジン、アグネスデジタル、アストンマーチャン、アドマイヤベガ、アパパネ、\nイナリワン、\nウオッカ", pages[3].Contents);
                Assert.Equal("【は】\nハルウララ、パンサラッサ、バンブーメモリー、\nヒシアマゾン", pages[8].Contents);
                // The sub-tags 【ABC】 and 【漢字】 stay on the わ page, each after a blank line, and the
                // Latin names are sorted.
                Assert.Equal("【わ】\nワークフォース\n\n【ABC】\nAlmond Eye、American Pharoah、Arrogate、Authentic、\nBig Brown、\nCigar\n\n【漢字】\n神馬", pages[11].Contents);
                // The counts include the new words (か 4, ら 2): 30 horses plus 12 others give 42.
                Assert.Equal("実在馬【あ】：7頭　\n実在馬【か】：4頭　\n実在馬【さ】：1頭　\n実在馬【た】：1頭　\n実在馬【な】：1頭　\n実在馬【は】：4頭　\n"
                    + "実在馬【ま】：1頭　\n実在馬【や】：1頭　【ら】：2頭　\n実在馬【わ】：1頭　【ABC】：6頭　【漢字】：1頭　\nその他馬：2頭\n騎手・調教師：1人\n"
                    + "その他人物：4人\nレース名：2\n組織・建造物：1\n出版物・作品名：1\nその他：1\n\n合計がいしゅつ数：42", pages[19].Contents);
                // Without colouring, the finalist's words keep the page's colour.
                var box = Session.Get<RichTextBox>(pages[4], "textBox");
                box.Select(box.Text.IndexOf("キタサンブラック"), 8);
                // MakeTemplate(false) leaves the new words uncoloured.
                Assert.NotEqual(Color.Red, box.SelectionColor);
            }
        }
    }
}
