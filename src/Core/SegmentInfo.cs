/*
 * SegmentInfo describes a song segment with its index, start and end times and a chorus flag, and
 * gives a readable ToString.
 */
using System;
using System.Runtime.CompilerServices;

namespace LyricSpeaker.Core
{
    public class SegmentInfo
    {
        #region Fields
        #endregion

        #region Properties
        public bool IsChorus { get; set; }
        public int Index { get; set; }
        public float Start { get; set; }
        public float End { get; set; }
        #endregion

        #region Constructors
        public SegmentInfo() {}
        #endregion

        #region Private Methods
        #endregion

        #region Public Methods

        /// <summary>
        /// The fields appear in a different order here than the properties are declared.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[SegmentInfo Start={0}, End={1}, Index={2}, IsChorus={3}]", Start, End, Index, IsChorus);
        }
        #endregion
    }
}
