using LyricSpeaker.Text;

namespace LyricSpeaker.UI.Element {
    /// <summary>
    /// Holds the font options and two strings for a notification text; Text and LoadText start
    /// empty rather than null, while FontOption starts null.
    /// </summary>
    internal class NotificationTextCreateOption {
        public CompositeFontOption[] FontOption { get; set; }

        private string _text = string.Empty;

        public string Text {
            get { return _text; }
            set { _text = value; }
        }

        private string _loadText = string.Empty;

        public string LoadText {
            get { return _loadText; }
            set { _loadText = value; }
        }
    }
}
