namespace LyricSpeaker.UI {
    /// <summary>
    /// What a queued NotificationCommand does.
    /// </summary>
    enum NotificationCommandType {
        ShowStatus,
        ShowMessage,
        Hide,
        Replace
    }
}
