/*
 * Two Sprint variants that both run the base Init and then differ only in the flag passed to
 * Build: false for Darkside, true for Lightside.
 */
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Sprint {
  public class SprintDarkside : Sprint {
    public override void Init(LyricData data) {
      base.Init();
      this.Build(data, false);
    }
  }

  public class SprintLightside : Sprint {
    public override void Init(LyricData data) {
      base.Init();
      this.Build(data, true);
    }
  }
}
