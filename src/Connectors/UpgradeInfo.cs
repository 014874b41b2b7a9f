namespace LyricSpeaker.Connectors
{
    /// <summary>
    /// Firmware upgrade steps; NoUpdate is the default, sent for an unknown step.
    /// </summary>
    public enum UpgradeState
    {
        NoUpdate,
        StartDownloading,
        DownloadProgress,
        StartUpdating,
        UpdateProgress,
        Complete,
        RebootRequired,
        Error
    }

    /// <summary>
    /// An upgrade step with its progress in percent (0-100).
    /// </summary>
    public class UpgradeInfo
    {
        public UpgradeState state;
        public int progress;

        public override string ToString()
        {
            return string.Format("{0} ({1}%)", state, progress);
        }
    }
}
