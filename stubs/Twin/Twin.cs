// Stand-in for the browser library (Twin) that K2S embeds, which can't be had here. Only the
// members that K2S calls; see Forms.cs for the board folder that takes the place of the servers.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Twin
{
    public struct ResSet
    {
        private int index;

        public ResSet(int index, string name, string email, string dateString, string id, string body) : this()
        {
            this.index = index;
            Name = name;
            Email = email;
            DateString = dateString;
            ID = id;
            Body = body;
        }

        /// <summary>The post number, from 1.</summary>
        public int Index { get { return index; } }
        public string Name { get; set; }
        public string Email { get; set; }
        public string DateString { get; private set; }
        public string ID { get; private set; }
        public string Body { get; set; }

        public static ResSet Empty
        {
            get { return new ResSet(0, "", "", "", "", ""); }
        }
    }

    public class ResSetCollection : List<ResSet>
    {
    }

    public class ReadOnlyResSetCollection : ReadOnlyCollection<ResSet>
    {
        public ReadOnlyResSetCollection(IList<ResSet> list) : base(list)
        {
        }
    }

    public class ThreadHeader
    {
        public string Subject { get; set; }
        public string Url { get; set; }
    }

    public class BoardInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
