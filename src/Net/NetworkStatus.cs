namespace LyricSpeaker.Net
{
  /// <summary>
  /// The device's network status text with the network's SSID. The text's first number is 1 while
  /// connected, e.g. "1#1,1#2,0#3,0#4,0".
  /// </summary>
  public class NetworkStatus
  {
    private readonly string _status;

    public string SSID { get; private set; }

    public bool IsConnected
    {
      get { return _status.Split('#', ',')[0] == "1"; }
    }

    public NetworkStatus(string status, string ssid)
    {
      _status = status;
      SSID = ssid;
    }

    public override string ToString()
    {
      return string.Format("{0} ({1}, connected: {2})", SSID, _status, IsConnected);
    }
  }
}
