using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;

namespace LyricSpeaker.Util
{
    public static partial class LyricElementExtension
    {
        /// <summary>
        /// An untimed element of the given type for plain text, which LyricTextMesh can render: a
        /// word ends after each space, and every character is an element of its own; all start and
        /// end at start.
        /// </summary>
        public static LyricElement CreateFromString(string text, LyricElementType type, float start)
        {
            var element = new LyricElement() { Type = type, Data = text, Start = start, End = start };
            var words = new List<LyricElement>();
            for (int i = 0; i < text.Length;)
            {
                int j = text.IndexOf(' ', i);
                j = j < 0 ? text.Length : j + 1;
                var word = new LyricElement()
                {
                    Type = LyricElementType.Word, Index = words.Count, Data = text.Substring(i, j - i),
                    Start = start, End = start, Parent = element
                };
                word.Children = word.Data.Select((c, k) => new LyricElement()
                {
                    Type = LyricElementType.Character, Index = k, Data = c.ToString(),
                    Start = start, End = start, Parent = word
                }).ToArray();
                words.Add(word);
                i = j;
            }
            element.Children = words.ToArray();
            return element;
        }
    }
}
