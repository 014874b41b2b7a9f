using LyricSpeaker.Core;
using LyricSpeaker.Rendering;

namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// A lyric layer played by a Lua motion script (the main.lua of a script directory).
    /// </summary>
    public class ScriptingLyricLayer : LyricLayer
    {
        private Sequencer _sequencer;
        private ScriptingBridge _bridge;

        public void Init(LyricData data, string scriptDirectory)
        {
            base.Init();
            _sequencer = new Sequencer(data);
            _bridge = new ScriptingBridge(scriptDirectory);
            _bridge.Init(_sequencer, data, _camera, ID);
        }

        /// <summary>
        /// Like the built-in motions waiting for their atlas, nothing runs until the script has a
        /// font; while paused, neither the lyric events nor the script's update() run.
        /// </summary>
        private void Update()
        {
            if (!_bridge.IsFontLoaded || _pausing) return;

            _sequencer.Update();
            _bridge.Update();
        }

        public override float CurrentTime
        {
            set { _sequencer.CurrentTime = value; }
        }

        public override void OnDestroy()
        {
            _bridge.Cleanup();
            base.OnDestroy();
        }
    }
}
