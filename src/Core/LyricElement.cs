/*
 * Represents one node of a lyric tree, with timing, text, a chorus flag, children and links to its
 * parent and siblings. The case methods rewrite the text of a node and all its descendants
 * recursively.
 */
using SimpleJSON;
using System;

namespace LyricSpeaker.Core
{
    public class LyricElement
    {
        #region Properties
        public LyricElementType Type { get; internal set; }
        public int Index { get; internal set; }
        public string Data { get; internal set; }
        public float Start { get; internal set; }
        public float End { get; internal set; }
        /// <summary>
        /// Derived on every read, for example Start 1.5 and End 4.0 give 2.5. It is negative if End
        /// is earlier than Start.
        /// </summary>
        public float Duration { get { return End - Start; } }
        public bool IsChorus { get; internal set; }

        public LyricElement[] Children { get; internal set; }
        public LyricElement Parent { get; internal set; }
        public LyricElement Next { get; internal set; }
        public LyricElement Previous { get; internal set; }
        #endregion

        #region Constructors
        public LyricElement() {}
        #endregion

        #region Public Methods
        /// <summary>
        /// Converts this node's text first and then recurses into each child, so a whole subtree
        /// changes in one call. A null Data value throws.
        /// </summary>
        public void ToUpper()
        {
            Data = Data.ToUpper();
            if (Children != null)
            {
                for (var i = 0; i < Children.Length; i++)
                {
                    Children[i].ToUpper();
                }
            }
        }

        public void ToLower()
        {
            Data = Data.ToLower();
            if (Children != null)
            {
                for (var i = 0; i < Children.Length; i++)
                {
                    Children[i].ToLower();
                }
            }
        }

        public override string ToString()
        {
            // Reports the child count as 0 when Children is null, so elements without children can
            // be logged.
            return string.Format("[LyricElement Type={0}, Index={1}, Start={2}, End={3}, Data={4}, IsChorus={5}, Children.Length={6}]", Type, Index, Start, End, Data, IsChorus, Children == null ? 0 : Children.Length);
        }
        #endregion
    }
}
