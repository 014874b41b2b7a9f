/*
 * BeatInfo holds a settable beat description, made of a time, a bar length in counts and a count,
 * and gives it a readable ToString.
 */
using System.Runtime.CompilerServices;

namespace LyricSpeaker.Core
{
    public class BeatInfo
    {
        #region Fields
        #endregion

        #region Properties
        public float Time { get; set; }
        public int CountsInBar { get; set; }
        public int Count { get; set; }
        #endregion

        #region Constructors
        public BeatInfo() {}
        #endregion

        #region Private Methods
        #endregion

        #region Public Methods

        public override string ToString()
        {
            return string.Format("[BeatInfo Time={0}, CountsInBar={1}, Count={2}]", Time, CountsInBar, Count);
        }
        #endregion
    }
}
