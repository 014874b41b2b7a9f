using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Util
{
    /// <summary>
    /// Small extensions on engine and collection types the motions share.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Shuffles in place (Fisher-Yates on UnityEngine.Random, so a seeded run repeats).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// The horizontal field of view in degrees, from the vertical one and the aspect.
        /// </summary>
        public static float GetHFOV(this Camera camera)
        {
            return 2f * Mathf.Atan(Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * camera.aspect) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Moves in local space on x and y only.
        /// </summary>
        public static void Translate(this Transform transform, float x, float y)
        {
            transform.Translate(x, y, 0f);
        }
    }

    /// <summary>
    /// Splitting a line into parts, and the time left until what follows an element.
    /// </summary>
    public static partial class LyricElementExtension
    {
        /// <summary>
        /// Splits a line's words into at most <paramref name="parts"/> consecutive parts (fewer when it has
        /// fewer words, so a one-word line gives one part). Each part is a new Line element whose Parent is
        /// the line, with those words as Children, chained to the other parts by Previous/Next. byTime
        /// cuts at the word starts nearest to equal shares of the line's time; otherwise the parts get
        /// equal shares of the characters (spaces not counted).
        /// </summary>
        public static LyricElement[] SplitElement(this LyricElement line, int parts, bool byTime = true)
        {
            var words = line.Children ?? new LyricElement[0];
            int n = Mathf.Clamp(parts, 1, Mathf.Max(words.Length, 1));
            var position = new float[words.Length + 1];
            for (int i = 0; i < words.Length; i++)
                position[i + 1] = byTime
                    ? (i + 1 < words.Length ? words[i + 1].Start - line.Start : line.Duration)
                    : position[i] + words[i].Data.Trim().Length;
            var cuts = new List<int> { 0 };
            for (int k = 1; k < n; k++)
            {
                float target = position[words.Length] * k / n;
                int best = cuts.Last() + 1;
                for (int i = best + 1; i <= words.Length - (n - k); i++)
                    if (Mathf.Abs(position[i] - target) < Mathf.Abs(position[best] - target))
                        best = i;
                cuts.Add(best);
            }
            cuts.Add(words.Length);

            var result = new LyricElement[n];
            for (int k = 0; k < n; k++)
            {
                var children = words.Skip(cuts[k]).Take(cuts[k + 1] - cuts[k]).ToArray();
                result[k] = new LyricElement()
                {
                    Type = LyricElementType.Line,
                    Index = k,
                    Data = children.Length == 0 ? line.Data : string.Concat(children.Select(w => w.Data)),
                    Start = children.Length == 0 ? line.Start : children[0].Start,
                    End = children.Length == 0 ? line.End : children.Last().End,
                    IsChorus = line.IsChorus,
                    Children = children,
                    Parent = line,
                    Previous = k == 0 ? null : result[k - 1]
                };
                if (k > 0)
                    result[k - 1].Next = result[k];
            }
            return result;
        }

        /// <summary>
        /// Time from the element's start to the start of its Next (the next word, part or line); for the
        /// last one, the time until the next line.
        /// </summary>
        public static float DurationUntilNext(this LyricElement element)
        {
            return element.Next != null ? element.Next.Start - element.Start : element.DurationUntilNextLine();
        }

        /// <summary>
        /// Time from the element's start to the start of the lyric line after the one it belongs to (found
        /// through Parent, so it works for words, characters and parts); after the last line, the time
        /// until that line's end.
        /// </summary>
        public static float DurationUntilNextLine(this LyricElement element)
        {
            var line = element;
            while (line.Parent != null)
                line = line.Parent;
            return (line.Next != null ? line.Next.Start : line.End) - element.Start;
        }
    }
}
