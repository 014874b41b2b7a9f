/*
 * MotionInfo holds a motion's version, type name, URI and directory, and its ToString shows every
 * field except the directory.
 */
using System;
using System.IO;

namespace LyricSpeaker.Core
{
    public class MotionInfo
    {
        #region Fields
        #endregion

        #region Properties
        public string Version { get; set; }
        public string TypeName { get; set; }
        public Uri Uri { get; set; }
        public string Directory { get; set; }
        #endregion

        #region Constructors
        public MotionInfo() {}
        #endregion

        #region Private Methods
        #endregion

        #region Public Methods
        /// <summary>
        /// Directory is left out of this text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[MotionInfo Version={0}, TypeName={1}, Uri={2}]", Version, TypeName, Uri);
        }
        #endregion
    }
}
