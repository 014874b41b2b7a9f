/*
 * Turns motion descriptions into script folders under the app's persistent data path, downloading
 * and unpacking zipped script packages when needed. GetMotionScriptDirectory looks for an empty
 * marker file named after the motion's version. If the marker exists, it resolves at once.
 * Otherwise Download streams the zip into a temp file, and Extract unpacks it, finds the main
 * script and copies that script's folder into a per-motion folder. The marker is written only
 * after extraction succeeds, so a failed update leaves no marker and the next call downloads
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using log4net;
using LyricSpeaker.Core;
using LyricSpeaker.Motions.Depressed;
using LyricSpeaker.Motions.Excite;
using LyricSpeaker.Motions.Happy;
using LyricSpeaker.Motions.Relax;
using LyricSpeaker.Motions.RaiseLine;
using LyricSpeaker.Motions.Sad;
using LyricSpeaker.Motions.Spark;
using LyricSpeaker.Motions.Sprint;
using LyricSpeaker.Motions.TextRibbon;
using LyricSpeaker.Motions.TextSprint;
using LyricSpeaker.Motions.TextTriangle;
using LyricSpeaker.Motions.Tough;
using RSG;
using UnityEngine;

namespace LyricSpeaker.MotionScript {
    public static class MotionScriptManager {
        private static readonly ILog log = LogManager.GetLogger(typeof(MotionScriptManager));

        /// <summary>
        /// Maps motion names to compiled motion types. IsBuiltIn checks this table with the
        /// dictionary's default comparer, so lookups match exact, case-sensitive keys.
        /// </summary>
        public static readonly Dictionary<string, Type> BuiltInMotions = new Dictionary<string, Type> {
            {"depressed", typeof(Depressed)},
            {"excite", typeof(Excite)},
            {"happy", typeof(Happy)},
            {"relax", typeof(Relax)},
            {"sad", typeof(Sad)},
            {"spark", typeof(Spark)},
            {"sprint-darkside", typeof(SprintDarkside)},
            {"sprint-lightside", typeof(SprintLightside)},
            {"tough", typeof(Tough)},
            {"raise-line", typeof(RaiseLine)},
            {"relax-line", typeof(RelaxLine)},
            {"tough-line", typeof(ToughLine)},
            {"text-triangle", typeof(TextTriangle)},
            {"text-ribbon", typeof(TextRibbon)},
            {"text-sprint", typeof(TextSprintDarkside)}
        };

        /// <summary>
        /// Number keys Alpha1 to Alpha9 each select a motion description. The first six set only
        /// TypeName. The last three also set a download Uri and the Version string that
        /// GetMotionScriptDirectory uses as the marker file name, so only entries like these can go
        /// through that method.
        /// </summary>
        public static readonly Dictionary<KeyCode, MotionInfo> OverrideInfo = new Dictionary<KeyCode, MotionInfo> {
            {KeyCode.Alpha1, new MotionInfo {TypeName = "depressed"}},
            {KeyCode.Alpha2, new MotionInfo {TypeName = "excite"}},
            {KeyCode.Alpha3, new MotionInfo {TypeName = "relax"}},
            {KeyCode.Alpha4, new MotionInfo {TypeName = "sprint-darkside"}},
            {KeyCode.Alpha5, new MotionInfo {TypeName = "sad"}},
            {KeyCode.Alpha6, new MotionInfo {TypeName = "happy"}},
            {
                KeyCode.Alpha7, new MotionInfo {
                    TypeName = "tough",
                    Uri = new Uri("http://update.example/motion_script/tough.zip"),
                    Version = "a44a801c1425f8288b034be38ce6b6fc"
                }
            },
            {
                KeyCode.Alpha8, new MotionInfo {
                    TypeName = "shout",
                    Uri = new Uri("http://update.example/motion_script/shout.zip"),
                    Version = "55f1456ae22090e3638137ab033dfbd8"
                }
            },
            {
                KeyCode.Alpha9, new MotionInfo {
                    TypeName = "basic1",
                    Uri = new Uri("http://update.example/motion_script/basic1.zip"),
                    Version = "a72d8360f986acc728ad60a05806b056"
                }
            }
        };

        /// <summary>
        /// Every read creates the folder if it is missing, so callers always receive a path that
        /// exists at that moment.
        /// </summary>
        public static string MotionsDirectory {
            get {
                var directory = Path.Combine(Application.persistentDataPath, "motions");
                if (!Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }

                return directory;
            }
        }

        public static bool IsBuiltIn(string name) {
            return BuiltInMotions.ContainsKey(name);
        }

        /// <summary>
        /// Resolves with the motion's script folder and also stores that folder in
        /// motion.Directory. For Version "abc", the cache check looks for
        /// motions/&lt;TypeName&gt;/abc, and an existing file skips the download.
        /// </summary>
        public static IPromise<string> GetMotionScriptDirectory(MotionInfo motion) {
            var motionPath = Path.Combine(MotionsDirectory, motion.TypeName);
            var versionPath = Path.Combine(motionPath, motion.Version);
            if (File.Exists(versionPath)) {
                log.InfoFormat("Hash({0}) doesn't changed. Use current file {1}", motion.Version, motionPath);
                motion.Directory = motionPath;
                // The executor resolves immediately, so the returned promise is already resolved
                // when the caller chains on it.
                return new Promise<string>((resolve, reject) => resolve(motionPath));
            }

            log.InfoFormat("Hash updated({0}). Download new motion scripts", motion.Version);
            // Runs only after Download resolves with the temp zip path, and maps that path to the
            // extracted folder.
            return Download(motion.Uri).Transform(zipPath => {
                string extractedPath;
                try {
                    extractedPath = Extract(zipPath, motion.TypeName);
                } finally {
                    File.Delete(zipPath);
                }
                // The marker is created last, after Extract has replaced the whole motion folder,
                // so markers for older versions are gone. Close releases the handle that
                // File.Create opened.
                File.Create(Path.Combine(extractedPath, motion.Version)).Close(); // mark version
                motion.Directory = extractedPath;
                return extractedPath;
            });
        }

        /// <summary>
        /// Streams the response body into a temp file and resolves with that file's path. On a
        /// non-success status, or on error, abort or timeout, the file is deleted and the promise
        /// is rejected. The callback writes whatever fragments are present on every call, but it
        /// settles the promise only in the terminal states listed in the switch.
        /// </summary>
        public static IPromise<string> Download(Uri uri) {
            var promise = new Promise<string>();
            // 100 * 1024 = 102400 bytes per streamed fragment.
            const int streamFragmentSize = 100 * 1024; // 100K

            // GetTempFileName creates an empty file, and FileMode.Create truncates and reopens it
            // for writing.
            var downloadPath = Path.GetTempFileName();
            var fs = new FileStream(downloadPath, FileMode.Create);
            var request = new HTTPRequest(uri, (req, res) => {
                log.DebugFormat("HTTP Status: {0}", req.State);
                // Fragments can be null(e.g. on 304 responses)
                var fragments = res != null ? res.GetStreamedFragments() : null;
                if (fragments != null) {
                    for (var i = 0; i < fragments.Count; ++i) {
                        var fragment = fragments[i];
                        log.DebugFormat("{0} bytes write to file {1}", fragment.Length, downloadPath);
                        fs.Write(fragment, 0, fragment.Length);
                    }
                }

                // Any state not listed here leaves the stream open so later fragments can be
                // appended.
                switch (req.State) {
                    case HTTPRequestStates.Finished:
                        fs.Close();
                        // A request that completed with a status such as 404 is still Finished, so
                        // success is checked separately here and the partial file is removed.
                        if (res.IsSuccess) {
                            promise.Resolve(downloadPath);
                        } else {
                            File.Delete(downloadPath);
                            log.ErrorFormat("Status={0}, IsSuccess={1}, Message={2}", res.StatusCode, res.IsSuccess, res.Message);
                            promise.Reject(new System.Net.WebException(String.Format("{0}: {1}", res.StatusCode, res.Message)));
                        }
                        break;
                    case HTTPRequestStates.Error:
                    case HTTPRequestStates.Aborted:
                    case HTTPRequestStates.ConnectionTimedOut:
                    case HTTPRequestStates.TimedOut:
                        fs.Close();
                        File.Delete(downloadPath);
                        log.Error("HTTPRequest error: " + req.State);
                        promise.Reject(new Exception(req.State.ToString()));
                        break;
                }
            });
            // The header and the streaming options are set before Send starts the request.
            request.SetHeader("User-Agent", Config.General.UserAgent);
            request.UseStreaming = true;
            request.StreamFragmentSize = streamFragmentSize;
            request.Send();
            return promise;
        }

        /// <summary>
        /// Unpacks the zip into a fresh random temp folder and searches the whole tree for the main
        /// script. It treats the folder holding that script as the package root and copies it to
        /// motions/&lt;motionName&gt;, replacing any existing folder. For example, if the script
        /// sits at pkg/sub/, only temp/pkg/sub and its contents are copied. The finally block
        /// removes the temp folder on every path.
        /// </summary>
        public static string Extract(string zipPath, string motionName) {
            if (!File.Exists(zipPath)) {
                throw new IOException("File not found: " + zipPath);
            }

            if (string.IsNullOrEmpty(motionName)) {
                throw new ArgumentException("motionName is null or empty");
            }

            var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDir);
            try {
                // decompress_File reports through a one-element error array. The code treats a
                // return value of 1 as success and puts any other value in the exception message.
                var err = new int[1];
                var ret = lzip.decompress_File(zipPath, tempDir, err, null);
                if (ret != 1) {
                    throw new IOException(string.Format("lzip.decompress_File error ({0}): {1}", ret, zipPath));
                }

                // When several copies of the main script exist, the first entry GetFiles returns
                // decides the root, and that order is not guaranteed.
                var mainScriptPath = Directory.GetFiles(tempDir, ScriptingBridge.MainScriptFileName,
                    SearchOption.AllDirectories);
                if (mainScriptPath.Length == 0) {
                    throw new ApplicationException(ScriptingBridge.MainScriptFileName + " not found in " + zipPath);
                }

                var rootDirectory = Path.GetDirectoryName(mainScriptPath[0]);
                var newDirectory = Path.Combine(MotionsDirectory, motionName);
                // Removing the old folder first keeps files from a previous version from
                // lingering. It also keeps CopyTo, which does not overwrite, from failing on
                // existing names.
                if (Directory.Exists(newDirectory)) {
                    Directory.Delete(newDirectory, true);
                }

                log.DebugFormat("Move {0} -> {1}", rootDirectory, newDirectory);
                DirectoryCopy(rootDirectory, newDirectory, true);
                Directory.Delete(rootDirectory, true);
                return newDirectory;
            } finally {
                if (Directory.Exists(tempDir)) {
                    Directory.Delete(tempDir, true);
                }
            }
        }

        /// <summary>
        /// Recursive copy that throws DirectoryNotFoundException when the source is missing.
        /// Because overwrite is false, an existing destination file makes CopyTo throw.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs) {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists) {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            var dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName)) {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            foreach (var file in dir.GetFiles()) {
                var temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs) {
                // Each subdirectory is copied into a same-named folder under the destination,
                // recursing to any depth.
                foreach (var subdir in dirs) {
                    var temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Deletes all cached motion folders along with their version markers, so the next
        /// GetMotionScriptDirectory call downloads again. The getter recreates a missing folder
        /// just before the delete, so a missing folder does not make this call fail.
        /// </summary>
        public static void ClearCache() {
            Directory.Delete(MotionsDirectory, true);
        }
    }
}
