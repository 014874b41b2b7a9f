/*
 * Two TextSprint variants; each Init runs the base initialisation, then Build, and they differ
 * only in Build's boolean flag.
 */
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.TextSprint
{
	public class TextSprintDarkside : TextSprint
	{
		public override void Init(LyricData data)
		{
			base.Init();
			this.Build(data, false);
		}
	}

	public class TextSprintLightside : TextSprint
	{
		public override void Init(LyricData data)
		{
			base.Init();
			this.Build(data, true);
		}
	}
}
