/*
 * Fades a colored rectangle mesh in and out together with a notification on a NotificationBox.
 * Show and Hide only queue commands. Update, when nothing is running, keeps just the latest queued
 * command and runs it, and the box's promise frees it for the next. BuildMesh must be called
 * before a command runs, since the fades read the MeshRenderer it adds.
 */
using LyricSpeaker.Graphics;
using RSG;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Action = System.Action;

namespace LyricSpeaker.UI {
    public class SoundOnlyLayer : MonoBehaviour {
        enum DisplayType {
            Normal,
            SoundOnly
        }
        enum CommandType {
            Show,
            Hide
        }
        class Command {
            public CommandType Type { get; set;  }
            public string Text { get; set; }

            public override string ToString() {
                return string.Format("[Command Type={0}, Text={1}]", Type, Text);
            }
        }
        private Command _runningCommand;
        private readonly LinkedList<Command> _commands = new LinkedList<Command>();

        public NotificationBox NotificationBox { protected get; set; }

        /// <summary>
        /// Activates the object so that Update runs. Start deactivates it at startup, and HideLayer
        /// deactivates it after fading out.
        /// </summary>
        public void Show(string text) {
            gameObject.SetActive(true);
            _commands.AddLast(new Command { Type = CommandType.Show, Text = text });
        }

        public void Hide() {
            _commands.AddLast(new Command { Type = CommandType.Hide });
        }

        private void Start() {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds a width by height rectangle from the origin. It uses a white material at zero
        /// alpha in render queue 3200 with shadows and probes off.
        /// </summary>
        public void BuildMesh(float width, float height) {
            ShapeMeshBuilder builder = new ShapeMeshBuilder(null);
            builder.Rectangle(0f, 0f, width, height);
            builder.Update();
            MeshFilter filter = gameObject.AddComponent<MeshFilter>();
            filter.sharedMesh = builder.Mesh;
            // レンダリング設定
            Material material = new Material(Shader.Find("Lyric Speaker/Color"));
            material.color = new Color(1f, 1f, 1f, 0f);
            material.renderQueue = 3200;
            MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        }

        private void Update() {
            if (_runningCommand == null) {
                // Drains the whole queue and keeps only the last command, so a Show followed by a
                // Hide in the same frame runs just the Hide.
                while (_commands.Count > 0) {
                    _runningCommand = _commands.First.Value;
                    _commands.RemoveFirst();
                }
                if (_runningCommand == null) {
                    return;
                }
                // Show is skipped while the box already shows something, since
                // NotificationBox.Show throws in that state. Hide is skipped when nothing is
                // shown.
                if (_runningCommand.Type == CommandType.Hide && !NotificationBox.IsShown) {
                    _runningCommand = null;
                    return;
                }
                if (_runningCommand.Type == CommandType.Show && NotificationBox.IsShown) {
                    _runningCommand = null;
                    return;
                }
                switch (_runningCommand.Type) {
                    case CommandType.Show:
                        ShowLayer();
                        break;
                    case CommandType.Hide:
                        HideLayer();
                        break;
                }
            }
        }

        private void ShowLayer() {
            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }
            // Alpha rises from 0 to 1 over 0.5 s. The command ends when the box's Show promise
            // resolves, not when the fade ends.
            LeanTween.value(gameObject, 0f, 1f, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(value => {
                gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, value);
            });
            NotificationBox.Show(_runningCommand.Text).Done(_ => _runningCommand = null);
        }

        private void HideLayer() {
            // The object is deactivated only after the 0.5 s fade, while the command ends when the
            // box's Hide resolves.
            LeanTween.value(gameObject, 1f, 0f, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnUpdate(value => {
                gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, value);
            }).setOnComplete(() => { gameObject.SetActive(false); });
            NotificationBox.Hide().Done(() => _runningCommand = null);
        }
    }
}
