/*
 * Queues notification requests by time and plays them one at a time on a message box and a status
 * box. The static entry points go through a scene-wide instance, which turns each request into
 * timed commands: a show, plus a matching Hide when a duration is given. Each frame, Update takes
 * the next due command only when none is running, may drop it or defer it behind a Hide, and then
 * starts it. The box's promise callback clears the running command, which lets the next one start.
 */
using UnityEngine;
using log4net;
using System;
using System.Collections.Generic;
namespace LyricSpeaker.UI {
    /// <summary>
    /// Start is an absolute Time.time. Duration is used at enqueue time, to add the matching Hide,
    /// and again when the show is deferred, to move that Hide with it.
    /// </summary>
    class NotificationCommand {
        public NotificationCommandType Type { get; set; }
        public float Start { get; set; }
        public float Duration { get; set; }
        public bool Underline { get; set; }
        public bool Alert { get; set; }
        public string Text { get; set; }
        public string SecondText { get; set; }
        public string ThirdText { get; set; }
        /// <summary>
        /// Set only on a show that was given a duration, and points to the Hide enqueued right
        /// after it.
        /// </summary>
        public NotificationCommand MatchingHide { get; set; }

        public override string ToString() {
            return string.Format("[Command Type={0}, Start={1}, Duration={2}, Underline={3}, Text={4}]", Type, Start, Duration, Underline, Text);
        }
    }
    public class NotificationManager : MonoBehaviour {
        /// <summary>
        /// Commands waiting to run, in insertion order. GetNextCommand removes entries as it takes
        /// them, and deferred shows are put back at index 0.
        /// </summary>
        private readonly List<NotificationCommand> _commands = new List<NotificationCommand>();
        /// <summary>
        /// Non-null while a command is in progress. Only the promise callbacks, or Update itself
        /// for dropped and instant commands, set it back to null, and that is what allows the next
        /// pick.
        /// </summary>
        private NotificationCommand _runningCommand;

        private static NotificationManager _instance;
        private static readonly ILog log = LogManager.GetLogger(typeof(NotificationManager));

        /// <summary>
        /// Found with FindObjectOfType on first use and cached. The static methods dereference it
        /// without a check.
        /// </summary>
        private static NotificationManager Instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<NotificationManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A duration of 0 queues no automatic Hide. The delay is in seconds from now.
        /// </summary>
        public static void ShowStatus(string text, string secondText = "", bool alert = false, float duration = 0f, float delay = 0f, bool force = false) {
            Instance.AddShowStatusCommand(text, secondText, alert, duration, delay, force);
        }

        public static void ShowMessage(string text, string secondText = "", bool underline = false, float duration = 0f, float delay = 0f, bool force = false) {
            Instance.AddShowMessageCommand(text, secondText, string.Empty, underline, duration, delay, force);
        }

        /// <summary>
        /// Puts the album on the second line and the artist on the third. It lasts 7 s and is
        /// forced, so it clears everything queued and hides whatever is showing first.
        /// </summary>
        public static void ShowTrackInfo(string title, string artist, string album) {
            artist = !string.IsNullOrEmpty(artist) ? artist : "Unknown Artist";
            Instance.AddShowMessageCommand(title, album, artist, false, 7f, 0f, true, true);
        }

        public static void Hide(float delay = 0f) {
            Instance.AddHideCommand(delay);
        }

        public static void Replace(string text) {
            Instance.AddReplaceCommand(text);
        }

        public static bool IsStatusShown {
            get { return Instance.StatusBox.IsShown; }
        }

        #region 受信専用プロパティ
        /// <summary>
        /// Set from outside this class. Update reads both without null checks, so they must be
        /// assigned before any command comes due.
        /// </summary>
        public NotificationBox NotificationBox { protected get; set; }
        public StatusBox StatusBox { protected get; set; }
        #endregion

        private void Update() {
            if (_runningCommand == null) {
                _runningCommand = GetNextCommand(true);
                if (_runningCommand == null) {
                    return;
                }
                // A Hide with neither box shown is dropped here. Running it would start no Hide
                // call, so nothing would ever clear _runningCommand.
                if (_runningCommand.Type == NotificationCommandType.Hide && !NotificationBox.IsShown && !StatusBox.IsShown) {
                    _runningCommand = null;
                    return;
                }
                // 常駐メッセージ以外を表示中のとき、現在表示中の常駐メッセージと同じ内容の場合は削除する
                // 常駐メッセージをある程度表示したら非表示命令を挟む
                if (_runningCommand.Type == NotificationCommandType.ShowMessage || _runningCommand.Type == NotificationCommandType.ShowStatus) {
                    if (NotificationBox.IsShown || StatusBox.IsShown) {
                        if ((NotificationBox.IsShown && _runningCommand.Text == this.NotificationBox.Text && _runningCommand.Type == NotificationCommandType.ShowMessage) ||
                            (StatusBox.IsShown && _runningCommand.Text == StatusBox.Text && _runningCommand.Type == NotificationCommandType.ShowStatus)) {
                            _runningCommand = null;
                            return;
                        }
                        // Only a status over a shown status goes straight in. Anything else is put
                        // back at the front, due 2 s from now, and a Hide runs first. Its own Hide
                        // moves with it.
                        if (!StatusBox.IsShown || _runningCommand.Type != NotificationCommandType.ShowStatus) {
                            // For example, a show deferred at time 20 with Duration 7 moves to 22
                            // and its Hide to 29. The Hide built below has Start 0 and runs right
                            // now.
                            _runningCommand.Start = Time.time + 2f;
                            if (_runningCommand.MatchingHide != null) {
                                _runningCommand.MatchingHide.Start = _runningCommand.Start + _runningCommand.Duration;
                            }
                            _commands.Insert(0, _runningCommand);
                            _runningCommand = new NotificationCommand { Type = NotificationCommandType.Hide };
                        }
                    }
                }
                log.DebugFormat("running command {0} {1}", _runningCommand.Type, _runningCommand.Text);
                switch (_runningCommand.Type) {
                    case NotificationCommandType.ShowStatus:
                        StatusBox.Show(_runningCommand.Text, _runningCommand.SecondText, _runningCommand.Alert).Done(() => _runningCommand = null);
                        break;
                    case NotificationCommandType.ShowMessage:
                        // When the text overflows, a Hide due after the scroll time is put at the
                        // front. The manager is freed as soon as the box resolves, not when that
                        // Hide runs.
                        NotificationBox.Show(_runningCommand.Text, _runningCommand.SecondText, _runningCommand.ThirdText, _runningCommand.Underline).Done(overflowDuration => {
                            if (0f < overflowDuration) {
                                _commands.Insert(0, new NotificationCommand {
                                    Type = NotificationCommandType.Hide,
                                    Start = Time.time + overflowDuration
                                });
                            }
                            _runningCommand = null;
                        });
                        break;
                    case NotificationCommandType.Hide:
                        // If both boxes are shown, both hides run, and whichever resolves first
                        // frees the manager.
                        if (NotificationBox.IsShown) {
                            NotificationBox.Hide().Done(() => _runningCommand = null);
                        }
                        if (StatusBox.IsShown) {
                            StatusBox.Hide().Done(() => _runningCommand = null);
                        }
                        break;
                    case NotificationCommandType.Replace:
                        // Finishes in the same frame. It only changes the first line of a box that
                        // is already shown.
                        if (NotificationBox.IsShown) {
                            NotificationBox.Text = _runningCommand.Text;
                        }
                        if (StatusBox.IsShown) {
                            StatusBox.Text = _runningCommand.Text;
                        }
                        _runningCommand = null;
                        break;
                }
            }
        }

        /// <summary>
        /// Scans from the front and takes each due command whose Start is not earlier than the last
        /// one taken. With removal, several due commands collapse into the last one taken and the
        /// earlier ones are discarded. A Replace taken after another command only copies its text
        /// into that command. Once something is taken, the scan stops at the first entry that fails
        /// the test. Example at time 6: from [Show at 5, Replace at 5, Hide at 12] it returns the
        /// Show carrying the Replace text and leaves the Hide.
        /// </summary>
        private NotificationCommand GetNextCommand(bool removeCommand = false) {
            float startTime = 0f;
            NotificationCommand command = null;
            for (int i = 0, removedCount = 0, count = _commands.Count; i < count; i++) {
                int j = i - removedCount;
                if (_commands[j].Start <= Time.time && startTime <= _commands[j].Start) {
                    startTime = _commands[j].Start;
                    if (command != null && _commands[j].Type == NotificationCommandType.Replace) {
                        command.Text = _commands[j].Text;
                    }
                    else {
                        command = _commands[j];
                    }
                    if (removeCommand) {
                        _commands.RemoveAt(j);
                        removedCount++;
                    }
                    if (command != null) {
                        log.InfoFormat("Running command candidate -> {0} {1}", command.Type, command.Text);
                    }
                }
                else if (command != null) {
                    break;
                }
            }
            return command;
        }

        /// <summary>
        /// Front entries starting later than the new request are dropped first, and force then
        /// empties the queue and adds an immediate Hide. With duration &gt; 0, a Hide at delay +
        /// duration follows and the show links to it. Called at time 10 with delay 1 and duration
        /// 5, the show is due at 11 and its Hide at 16.
        /// </summary>
        private void AddShowStatusCommand(string text, string secondText = "", bool alert = false, float duration = 0f, float delay = 0f, bool force = false) {
            float delayedStart = Time.time + delay;
            while (_commands.Count > 0 && _commands[0].Start > delayedStart) {
                _commands.RemoveAt(0);
            }
            if (force) {
                _commands.Clear();
                AddHideCommand();
            }
            _commands.Add(new NotificationCommand {
                Type = NotificationCommandType.ShowStatus,
                Start = Time.time + delay,
                Duration = duration,
                Alert = alert,
                Text = text,
                SecondText = secondText
            });
            if (duration > 0f) {
                AddHideCommand(delay + duration);
                // Both were just appended, so the show is second to last and its Hide is last.
                _commands[_commands.Count - 2].MatchingHide = _commands[_commands.Count - 1];
            }
        }

        /// <summary>
        /// Same queueing rules as AddShowStatusCommand, applied to the message box with up to three
        /// lines.
        /// </summary>
        private void AddShowMessageCommand(string text, string secondText, string thirdText, bool underline, float duration = 0f, float delay = 0f, bool force = false, bool trackInfo = false) {
            float delayedStart = Time.time + delay;
            while (_commands.Count > 0 && _commands[0].Start > delayedStart) {
                _commands.RemoveAt(0);
            }
            if (force) {
                _commands.Clear();
                AddHideCommand();
            }
            _commands.Add(new NotificationCommand {
                Type = NotificationCommandType.ShowMessage,
                Start = Time.time + delay,
                Duration = duration,
                Underline = underline,
                Text = text,
                SecondText = secondText,
                ThirdText = thirdText
            });
            if (duration > 0f) {
                AddHideCommand(delay + duration);
                _commands[_commands.Count - 2].MatchingHide = _commands[_commands.Count - 1];
            }
        }

        private void AddHideCommand(float delay = 0f) {
            _commands.Add(new NotificationCommand {
                Type = NotificationCommandType.Hide,
                Start = Time.time + delay
            });
        }

        /// <summary>
        /// Due at once. If GetNextCommand takes another command in the same scan, it folds this
        /// text into that command; otherwise the Replace runs on its own.
        /// </summary>
        private void AddReplaceCommand(string text) {
            _commands.Add(new NotificationCommand {
                Type = NotificationCommandType.Replace,
                Text = text,
                Start = Time.time
            });
        }
    }
}
