// Stand-in for the Funnel native plug-in (FunnelSender, global namespace), which publishes a render texture to the
// host application under a screen name. Nothing is rendered or shared here: it holds the values and logs at Start
// the screen name it would publish under.
using UnityEngine;

public class FunnelSender : MonoBehaviour
{
	public RenderTexture TargetTexture { get; set; }
	public string ScreenName { get; set; }

	void Start()
	{
		Debug.Log("FunnelSender: would publish the texture as screen \"" + ScreenName + "\"");
	}
}
