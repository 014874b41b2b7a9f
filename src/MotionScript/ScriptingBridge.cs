/*
 * Runs a Lua script from a given directory and connects it to the lyric sequencer, a camera and
 * the scene. The static Init registers C# types with MoonSharp, and the instance Init builds a new
 * Script, publishes factory functions and enum tables as globals, runs main.lua, then reads the
 * handler functions the script defined. Sequencer events and Update call those handlers through
 * DoCallback, which logs Lua runtime errors instead of throwing them. Every GameObject, font
 * atlas, timeout and interval made for the script is recorded so that Cleanup can unsubscribe and
 * destroy them. When main.moon exists, error messages are mapped back to MoonScript lines with
 * moonc.
 */
using UnityEngine;
using MoonSharp.Interpreter;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using System.IO;
using LyricSpeaker.Audio;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// One bridge serves one script directory; Init and Cleanup may alternate, and each Init builds
    /// a new interpreter.
    /// </summary>
    public class ScriptingBridge
    {

        /// <summary>
        /// main.lua is executed even when main.moon exists; main.moon is only read by moonc when an
        /// error message is converted.
        /// </summary>
        public static readonly string MainScriptFileName = "main.lua";

        protected Sequencer _sequencer;

        protected Camera _camera;

        protected string _scriptDirectoryPath;

        /// <summary>
        /// Set once in the constructor, and only read by ConvertToMoonScriptError.
        /// </summary>
        protected bool _isMoonScript;
        /// <summary>
        /// Applied to each node, text mesh, shape mesh and particle system root created for the
        /// script.
        /// </summary>
        protected int _layer;

        /// <summary>
        /// Null until the first Init; replaced on each Init.
        /// </summary>
        protected Script _script;
        /// <summary>
        /// The handler fields stay unassigned if running the main script throws; a missing global
        /// reads back as Nil, which DoCallback ignores.
        /// </summary>
        protected DynValue _segmentStart;
        protected DynValue _segmentEnd;
        protected DynValue _lineStart;
        protected DynValue _lineEnd;
        protected DynValue _wordStart;
        protected DynValue _wordEnd;
        protected DynValue _characterStart;
        protected DynValue _characterEnd;
        protected DynValue _beat;
        protected DynValue _update;

        /// <summary>
        /// Ownership lists for Cleanup; they are null after Cleanup, which the font load callbacks
        /// check.
        /// </summary>
        protected List<System.Object> _createdObjects;
        protected List<int> _createdIntervals;
        protected List<int> _createdTimeouts;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ScriptingBridge));

        /// <summary>
        /// Only records the directory and whether main.moon is present; no script runs until Init.
        /// </summary>
        public ScriptingBridge(string scriptDirectoryPath)
        {
            log.InfoFormat("MotionScript started in directory {0}", scriptDirectoryPath);

            _scriptDirectoryPath = scriptDirectoryPath;
            _isMoonScript = File.Exists(_scriptDirectoryPath + "/main.moon");
        }

        /// <summary>
        /// Types must be registered before Init wraps or passes their instances, or MoonSharp
        /// cannot expose them as userdata. DebugPrint sends Lua print output to the log with a
        /// prefix.
        /// </summary>
        public static void Init()
        {
            Script.DefaultOptions.DebugPrint = s => { log.Debug("[MotionScript] " + s); };
            UserData.RegisterType<Vector3>();
            UserData.RegisterType<Quaternion>();
            UserData.RegisterType<Bounds>();
            // Makes the static extension methods of BoundsExtensions callable as methods on Bounds
            // values from Lua.
            UserData.RegisterExtensionType(typeof(Util.BoundsExtensions));
            UserData.RegisterType<Random>();
            UserData.RegisterType<CameraFacade>();
            UserData.RegisterType<LTDescr>();
            UserData.RegisterType<LeanTweenType>();
            UserData.RegisterExtensionType(typeof(LTDescrExtension));
            UserData.RegisterType<LyricElement>();
            UserData.RegisterType<BeatInfo>();
            UserData.RegisterType<SegmentInfo>();
            UserData.RegisterType<LyricData>();
            UserData.RegisterType<LyricTextMesh>();
            UserData.RegisterType<LyricTextMeshOrigin>();
            UserData.RegisterType<HorizontalAlign>();
            UserData.RegisterType<VerticalAlign>();
            UserData.RegisterType<SequencerFacade>();
            UserData.RegisterType<FontFacade>();
            UserData.RegisterType<TextMeshFacade>();
            UserData.RegisterType<CompositeFontOption>();
            UserData.RegisterType<CharType>();
            UserData.RegisterType<ShapeMeshFacade>();
            UserData.RegisterType<TransformFacade>();
            UserData.RegisterType<LibTessDotNet.WindingRule>();
            UserData.RegisterType<ShapeMeshBuilder.LineCaps>();
            UserData.RegisterType<ShapeMeshBuilder.LineJoins>();
            UserData.RegisterType<MaterialType>();
            UserData.RegisterType<MicrophoneInput>();
            UserData.RegisterType<MathUtils>();
        }

        /// <summary>
        /// Reset to false by Init and Cleanup, set to true by the first font load that completes
        /// while the bridge is live.
        /// </summary>
        public bool IsFontLoaded
        {
            get;
            set;
        }

        //
        // Main
        //

        public void Init(Sequencer sequencer, LyricData data, Camera camera, int layer)
        {
            // Steps run in order: subscribe to events, reset the ownership lists, build the
            // interpreter and its globals, run the main script, then read its handlers.
            IsFontLoaded = false;

            // With a null sequencer no events arrive and no sequencer global exists, so only
            // Update can drive the script.
            if (sequencer != null)
            {
                _sequencer = sequencer;
                _sequencer.SegmentStart += OnSegmentStart;
                _sequencer.SegmentEnd += OnSegmentEnd;
                _sequencer.LineStart += OnLineStart;
                _sequencer.LineEnd += OnLineEnd;
                _sequencer.WordStart += OnWordStart;
                _sequencer.WordEnd += OnWordEnd;
                _sequencer.CharacterStart += OnCharacterStart;
                _sequencer.CharacterEnd += OnCharacterEnd;
                _sequencer.Beat += OnBeat;
            }
            _createdObjects = new List<System.Object>();
            _createdIntervals = new List<int>();
            _createdTimeouts = new List<int>();

            _script = new Script();

            // require resolves names against the script directory, so require "util" loads
            // <dir>/util.lua.
            var fs = new MoonSharp.Interpreter.Loaders.FileSystemScriptLoader();
            fs.ModulePaths = new string[] { Path.Combine(_scriptDirectoryPath, "?.lua") };
            _script.Options.ScriptLoader = fs;

            // Vector3 and Bounds are exposed as constructor functions; Bounds takes no arguments
            // and returns a default Bounds.
            _script.Globals["Vector3"] = (System.Func<float, float, float, Vector3>)NewVector3;
            _script.Globals["Bounds"] = (System.Func<Bounds>)(() => new Bounds());
            // Assigning a Type publishes its static members, so Lua can call Random and MathUtils
            // directly and read enum values such as EaseType entries by name.
            _script.Globals["Random"] = typeof(UnityEngine.Random);
            _script.Globals["MathUtils"] = typeof(MathUtils);

            _camera = camera;

            // The CameraFacade component is reused if the camera already has one, and its camera
            // reference is refreshed on each Init.
            var camFacade = camera.GetOrAddComponent<CameraFacade>();
            camFacade._camera = camera;
            _script.Globals["Camera"] = camFacade;

            _script.Globals["Node"] = (System.Func<string, TransformFacade>)NewNode;

            _script.Globals["EaseType"] = typeof(LeanTweenType);
            _script.Globals["Winding"] = typeof(LibTessDotNet.WindingRule);
            _script.Globals["TextMeshOrigin"] = typeof(LyricTextMeshOrigin);
            _script.Globals["HorizontalAlign"] = typeof(HorizontalAlign);
            _script.Globals["VerticalAlign"] = typeof(VerticalAlign);
            _script.Globals["Materials"] = typeof(MaterialType);
            _script.Globals["AudioInput"] = typeof(MicrophoneInput);

            _script.Globals["CharType"] = typeof(CharType);
            _script.Globals["FontOption"] = (System.Func<CharType, string, float[], CompositeFontOption>)NewFontOption;
            _script.Globals["Font"] = (System.Func<string, string, Closure, FontFacade>)NewFont;
            _script.Globals["CompositeFont"] = (System.Func<List<CompositeFontOption>, string, Closure, FontFacade>)NewCompositeFont;
            _script.Globals["TextMesh"] = (NewTextMeshDelegate)NewTextMesh;
            _script.Globals["ShapeMesh"] = (System.Func<MaterialType, ShapeMeshFacade>)NewShapeMesh;
            _script.Globals["LineCap"] = typeof(ShapeMeshBuilder.LineCaps);
            _script.Globals["LineJoin"] = typeof(ShapeMeshBuilder.LineJoins);

            _script.Globals["ParticleSystem"] = (System.Action)NewParticleSystem;
            _script.Globals["tween_value"] = (System.Func<float, float, float, LTDescr>)TweenValue;
            _script.Globals["set_timeout"] = (System.Func<float, Closure, int>)SetTimeout;
            _script.Globals["set_interval"] = (System.Func<float, Closure, int>)SetInterval;
            // This calls Timer directly and leaves the id in _createdIntervals, so Cleanup later
            // clears that id again.
            _script.Globals["clear_interval"] = (System.Action<int>)Timer.ClearInterval;
            _script.Globals["perlin_noise"] = (System.Func<float, float, float>)Mathf.PerlinNoise;

            if (sequencer != null)
            {
                // The script sees the sequencer only through SequencerFacade.
                _script.Globals["sequencer"] = UserData.Create(new SequencerFacade(sequencer));
            }
            if (data != null)
            {
                _script.Globals["lyric_data"] = UserData.Create(data);
            }

            // Set before the main script runs, because its top-level code may already create nodes
            // or meshes that read _layer.
            _layer = layer;

            // The top-level chunk defines the global handler functions, which are read once right
            // after it runs; handlers assigned later are not seen. Syntax and runtime errors are
            // logged and Init returns normally, but a missing main.lua throws out of Init.
            try
            {
                _script.DoString(GetMainScriptCode());
                _segmentStart = _script.Globals.Get("segment_start");
                _segmentEnd = _script.Globals.Get("segment_end");
                _lineStart = _script.Globals.Get("line_start");
                _lineEnd = _script.Globals.Get("line_end");
                _wordStart = _script.Globals.Get("word_start");
                _wordEnd = _script.Globals.Get("word_end");
                _characterStart = _script.Globals.Get("character_start");
                _characterEnd = _script.Globals.Get("character_end");
                _beat = _script.Globals.Get("beat");
                _update = _script.Globals.Get("update");
            }
            catch (SyntaxErrorException ex)
            {
                log.Error(ConvertToMoonScriptError(ex), ex);
            }
            catch (ScriptRuntimeException ex)
            {
                log.Error(ConvertToMoonScriptError(ex), ex);
            }

        }

        /// <summary>
        /// Reads the whole file on each call; File.ReadAllText throws if it is missing.
        /// </summary>
        public string GetMainScriptCode()
        {
            string mainScriptPath = Path.Combine(_scriptDirectoryPath, MainScriptFileName);
            log.DebugFormat("Main script loaded from {0}", mainScriptPath);
            return File.ReadAllText(mainScriptPath);
        }

        /// <summary>
        /// Calls the script's update function with no arguments, if one was defined.
        /// </summary>
        public void Update()
        {
            DoCallback(_update);
        }

        /// <summary>
        /// Cleanup nulls the ownership lists, so it must not run twice without an Init in between.
        /// </summary>
        public void Cleanup()
        {
            if (_sequencer != null)
            {
                _sequencer.SegmentStart -= OnSegmentStart;
                _sequencer.SegmentEnd -= OnSegmentEnd;
                _sequencer.LineStart -= OnLineStart;
                _sequencer.LineEnd -= OnLineEnd;
                _sequencer.WordStart -= OnWordStart;
                _sequencer.WordEnd -= OnWordEnd;
                _sequencer.CharacterStart -= OnCharacterStart;
                _sequencer.CharacterEnd -= OnCharacterEnd;
                _sequencer.Beat -= OnBeat;
                _sequencer = null;
            }
            // Only GameObjects, SDFFonts and SDFFontSubsetAtlases are destroyed; the factories in
            // this class add only GameObjects and atlases.
            foreach (System.Object obj in _createdObjects)
            {
                if (obj is GameObject)
                {
                    GameObject gameObject = (GameObject)obj;
                    GameObject.Destroy(gameObject);
                }
                else if (obj is SDFFont)
                {
                    SDFFont font = (SDFFont)obj;
                    font.Destroy();
                }
                else if (obj is SDFFontSubsetAtlas)
                {
                    SDFFontSubsetAtlas atlas = (SDFFontSubsetAtlas)obj;
                    atlas.Destroy();
                }
            }
            _createdObjects.Clear();
            // A null list tells font loads that finish later that the bridge is cleaned up.
            _createdObjects = null;

            // Ids of timeouts that already fired are cleared here too, since nothing removes them
            // from the list.
            foreach (int id in _createdIntervals)
            {
                UnityEngine.Debug.LogWarningFormat("interval {0}", id);
                Timer.ClearInterval(id);
            }
            _createdIntervals.Clear();
            _createdIntervals = null;

            foreach (int id in _createdTimeouts)
            {
                UnityEngine.Debug.LogWarningFormat("timeout {0}", id);
                Timer.ClearTimeout(id);
            }
            _createdTimeouts.Clear();
            _createdTimeouts = null;

            IsFontLoaded = false;
        }

        //
        // Events
        //
        private void OnSegmentStart(object sender, LyricEventArgs ev)
        {
            // Segment handlers receive ev.Segment, line, word and character handlers receive
            // ev.Element, and the beat handler receives ev.Beat.
            DoCallback(_segmentStart, ev.Segment);
        }

        private void OnSegmentEnd(object sender, LyricEventArgs ev)
        {
            DoCallback(_segmentEnd, ev.Segment);
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            DoCallback(_lineStart, ev.Element);
        }

        private void OnLineEnd(object sender, LyricEventArgs ev)
        {
            DoCallback(_lineEnd, ev.Element);
        }

        private void OnWordStart(object sender, LyricEventArgs ev)
        {
            DoCallback(_wordStart, ev.Element);
        }

        private void OnWordEnd(object sender, LyricEventArgs ev)
        {
            DoCallback(_wordEnd, ev.Element);
        }

        private void OnCharacterStart(object sender, LyricEventArgs ev)
        {
            DoCallback(_characterStart, ev.Element);
        }

        private void OnCharacterEnd(object sender, LyricEventArgs ev)
        {
            DoCallback(_characterEnd, ev.Element);
        }

        private void OnBeat(object sender, LyricEventArgs ev)
        {
            DoCallback(_beat, ev.Beat);
        }

        //
        // Methods
        //
        private void DoCallback(DynValue function, params object[] args)
        {
            // Skipped when the value is null or not a function, e.g. a handler the script never
            // defined. Only ScriptRuntimeException is caught, so a Lua error is logged and the
            // sequencer's event dispatch continues.
            if (function != null && function.Type == DataType.Function)
            {
                try
                {
                    _script.Call(function, args);
                }
                catch (ScriptRuntimeException ex)
                {
                    log.Error(ConvertToMoonScriptError(ex), ex);
                }
            }
        }

        private Vector3 NewVector3(float x = 0, float y = 0, float z = 0)
        {
            return new Vector3(x, y, z);
        }

        //
        // Facades
        //
        private delegate TextMeshFacade NewTextMeshDelegate(LyricElement element, FontFacade font, float size, LyricTextMeshOrigin origin, float tracking);

        /// <summary>
        /// The node is a sibling of the camera, sharing its parent, and is destroyed by Cleanup;
        /// Lua gets the TransformFacade component, not the GameObject.
        /// </summary>
        private TransformFacade NewNode(string name = "Node")
        {
            GameObject gameObject = new GameObject(name);
            gameObject.layer = _layer;
            gameObject.transform.parent = _camera.transform.parent;
            _createdObjects.Add(gameObject);

            return gameObject.AddComponent<TransformFacade>();
        }

        /// <summary>
        /// args must hold exactly four numbers, in order base scale, base line, vertical scale and
        /// horizontal scale, e.g. {1, 0.1, 1, 1}. Any other count logs and returns a default option
        /// with no character type or font name set.
        /// </summary>
        private CompositeFontOption NewFontOption(CharType charType, string fontPath, float[] args)
        {
            if (args.Length != 4)
            {
                log.InfoFormat("NewSDFFontSubsetAtlasFontOption : argment number is wrong.");
                return new CompositeFontOption();
            }

            var option = new CompositeFontOption();
            option.CharType = charType;
            option.FontName = fontPath;
            option.BaseScale = args[0];
            option.BaseLine = args[1];
            option.VerticalScale = args[2];
            option.HorizontalScale = args[3];
            return option;
        }

        /// <summary>
        /// The facade is returned at once, but its atlas is only set when loading completes.
        /// Creating a TextMesh from it before the callback runs uses a null atlas. Any load completed
        /// before Cleanup sets IsFontLoaded for the whole bridge.
        /// </summary>
        private FontFacade NewCompositeFont(List<CompositeFontOption> options, string charset, Closure callback)
        {
            FontFacade font = new FontFacade();
            // The facade is filled in inside the load callback, not here.
            SDFFontLoader.Load(options, charset, (SDFFontSubsetAtlas atlas) =>
            {
                // After Cleanup the script is gone, so the atlas is only destroyed.
                if (_createdObjects == null)
                {
                    atlas.Destroy();
                    return;
                }
                IsFontLoaded = true;
                _createdObjects.Add(atlas);
                font._atlas = atlas;
                if (callback != null)
                {
                    // Errors raised by the script callback are not caught here.
                    callback.Call(font);
                }
            });
            return font;
        }

        /// <summary>
        /// Same flow as NewCompositeFont, but loads one named font instead of a list of options.
        /// </summary>
        private FontFacade NewFont(string fontName, string charset, Closure callback)
        {
            FontFacade font = new FontFacade();
            SDFFontLoader.Load(fontName, charset, (SDFFontSubsetAtlas atlas) =>
            {
                // After Cleanup the script is gone, so the atlas is only destroyed.
                if (_createdObjects == null)
                {
                    atlas.Destroy();
                    return;
                }
                IsFontLoaded = true;
                _createdObjects.Add(atlas);
                font._atlas = atlas;
                if (callback != null)
                {
                    callback.Call(font);
                }
            });
            return font;
        }

        /// <summary>
        /// Reads font._atlas at call time, so the font's load callback must have run first.
        /// Defaults are size 100, TopLeft origin and tracking 0.
        /// </summary>
        private TextMeshFacade NewTextMesh(LyricElement element, FontFacade font, float size = 100f, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft, float tracking = 0f)
        {
            // The mesh is placed beside the camera like a node and owned by the bridge until
            // Cleanup.
            var mesh = LyricTextMesh.Create(element, font._atlas, size, origin, tracking);
            mesh.gameObject.layer = _layer;
            mesh.transform.parent = _camera.transform.parent;

            _createdObjects.Add(mesh.gameObject);

            var facade = mesh.gameObject.AddComponent<TextMeshFacade>();
            facade._mesh = mesh;
            return facade;
        }

        /// <summary>
        /// Returns nil to Lua when there is no camera. Each call builds a new Material; a
        /// MaterialType not listed in the switch leaves the material null.
        /// </summary>
        private ShapeMeshFacade NewShapeMesh(MaterialType materialType = MaterialType.Black)
        {
            if (_camera == null)
            {
                return null;
            }

            Material mat = null;
            switch (materialType)
            {
                case MaterialType.Black:
                    mat = new Material(Shader.Find("Lyric Speaker/Color"));
                    mat.SetColor("_Color", Color.black);
                    break;
                case MaterialType.White:
                    mat = new Material(Shader.Find("Lyric Speaker/Color"));
                    mat.SetColor("_Color", Color.white);
                    break;
                case MaterialType.Invert:
                    mat = new Material(Shader.Find("Lyric Speaker/Invert"));
                    break;
                case MaterialType.Mask:
                    mat = new Material(Shader.Find("Lyric Speaker/Mask"));
                    break;
                case MaterialType.Texture:
                    mat = new Material(Shader.Find("Lyric Speaker/Texture"));
                    break;
                case MaterialType.Debug:
                    mat = new Material(Shader.Find("Unlit/Color"));
                    mat.SetColor("_Color", Color.yellow);
                    break;
            }

            var gameObject = new GameObject("ShapeMesh");
            gameObject.layer = _layer;
            gameObject.transform.parent = _camera.transform.parent;
            _createdObjects.Add(gameObject);

            var facade = gameObject.AddComponent<ShapeMeshFacade>();
            // The facade gets an empty builder, the material and the script directory path.
            facade.Init(new ShapeMeshBuilder(null), mat, _scriptDirectoryPath);

            var renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = mat;

            var meshFilter = gameObject.AddComponent<MeshFilter>();
            // The filter references the builder's mesh, so later edits through facade.Builder show
            // without reassigning it.
            meshFilter.sharedMesh = facade.Builder.Mesh;
            return facade;
        }

        private void NewParticleSystem() {
            // The prefab is loaded from Resources on each call, and nothing is returned to Lua.
            var prefab = Resources.Load<GameObject>("Motions/Particles/Floating Dots");
            var obj = GameObject.Instantiate(prefab);
            // Only the root object's layer is set; child objects keep the prefab's layers.
            obj.layer = _layer;
            obj.transform.parent = _camera.transform.parent;
            _createdObjects.Add(obj);
            // Set the position of the particle system so that it can always be displayed in the front of the camera
            obj.transform.parent = _camera.transform;
        }

        private LTDescr TweenValue(float from, float to, float duration)
        {
            // The tween is attached to the camera's parent GameObject, so the camera must have a
            // parent. The LTDescr is returned so the script can chain calls on it through
            // LTDescrExtension.
            return LeanTween.value(_camera.transform.parent.gameObject, from, to, duration);
        }

        private int SetTimeout(float delay, Closure callback)
        {
            // Wraps the Lua closure so that its runtime errors are logged rather than thrown into
            // Timer.
            int id = Timer.SetTimeout(delay, () =>
            {
                try
                {
                    callback.Call();
                }
                catch (ScriptRuntimeException ex)
                {
                    log.Error(ConvertToMoonScriptError(ex), ex);
                }
            });
            // The id is recorded for Cleanup and returned so the script can refer to it.
            _createdTimeouts.Add(id);
            return id;
        }

        private int SetInterval(float delay, Closure callback)
        {
            // Same as SetTimeout, but Timer repeats the call until the interval is cleared.
            int id = Timer.SetInterval(delay, () =>
            {
                try
                {
                    callback.Call();
                }
                catch (ScriptRuntimeException ex)
                {
                    log.Error(ConvertToMoonScriptError(ex), ex);
                }
            });
            _createdIntervals.Add(id);
            return id;
        }

        private string ConvertToMoonScriptError(InterpreterException exception)
        {
            // The decorated message is returned unchanged for plain Lua scripts, and also whenever
            // any later step finds nothing.
            if (!_isMoonScript)
            {
                return exception.DecoratedMessage;
            }

            // moonc is looked for at a fixed absolute path only.
            if (!File.Exists("/usr/local/bin/moonc"))
            {
                log.WarnFormat("There is no moonc command -> {0}", "/usr/local/bin/moonc");
                return exception.DecoratedMessage;
            }

            // search lua error line number
            MatchCollection matches = Regex.Matches(exception.DecoratedMessage, @"\:\((\d+)");
            if (matches.Count == 0)
            {
                log.WarnFormat("Error line number not found");
                return exception.DecoratedMessage;
            }

            int luaErrorLineNumber = int.Parse(matches[0].Groups[1].Value);

            Process proc = new Process();
            proc.StartInfo.FileName = "/usr/local/bin/moonc";
            // moonc runs directly rather than through a shell, with -X so it prints its
            // Lua-to-MoonScript line mapping. The path is passed as one argument of the list, so a
            // path containing quotes or spaces stays one argument.
            proc.StartInfo.ArgumentList.Add("-X");
            proc.StartInfo.ArgumentList.Add(_scriptDirectoryPath + "/main.moon");
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.CreateNoWindow = true;
            // moonc runs from the directory one level above Application.dataPath.
            proc.StartInfo.WorkingDirectory = UnityEngine.Application.dataPath + "/..";
            proc.StartInfo.UseShellExecute = false;
            proc.Start();

            // Standard output is read to the end before WaitForExit, so moonc cannot stall on a
            // full output pipe while this thread waits.
            string lineMapping = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            proc.Dispose();

            // a corresponding moon script line number include a lua error line
            // Ex) `97:[  ] >>  14:[ if subscript.is_file? "line#{@} = #{line}\\n#{script}" then`
            string pattern = string.Format(@"\d+\s+{0}:\[ .+? \] >> (\d+:\[ .+? \])", luaErrorLineNumber);
            matches = Regex.Matches(lineMapping, pattern);
            if (matches.Count == 0)
            {
                log.WarnFormat("Corresponding MoonScript line not found. (Lua error line number is {0})", luaErrorLineNumber);
                return exception.DecoratedMessage;
            }

            // The result puts the mapped MoonScript line before exception.Message, which has no
            // Lua location, e.g. "14:[ ... ]: attempt to call a nil value".
            return matches[0].Groups[1].Value + ": " + exception.Message;
        }

    }
}
