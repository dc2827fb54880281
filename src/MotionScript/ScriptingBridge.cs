/*
 * Hosts a MoonSharp Lua interpreter that drives on-screen motion from a script directory. The
 * static Init registers Unity and app types with MoonSharp so scripts can use them, and the
 * constructor records the directory and whether a main.moon is present. The instance Init
 * subscribes to the sequencer's lyric events, fills the Lua globals with factory functions and
 * enums, runs main.lua and caches the callback functions it defines. Sequencer events and Update
 * forward into those callbacks through DoCallback. Each GameObject, font atlas, timeout and
 * interval created for the script is recorded so Cleanup, which needs the lists the instance Init
 * made, can unsubscribe and release them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;
using LyricSpeaker.Audio;
using LyricSpeaker.Util;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;
using System.Text.RegularExpressions;
using LibTessDotNet;
using log4net;
using System.Diagnostics;

namespace LyricSpeaker.MotionScript {

    public class ScriptingBridge {

        private static readonly ILog log = LogManager.GetLogger(typeof(ScriptingBridge));

        /// <summary>
        /// Set to true when a font load requested by the script completes; Init and Cleanup reset
        /// it to false.
        /// </summary>
        public bool IsFontLoaded { get; set; }

        protected Sequencer _sequencer;
        protected Camera _camera;
        protected string _scriptDirectoryPath;
        /// <summary>
        /// True when main.moon exists in the script directory; only then does error reporting try
        /// to map Lua line numbers back to MoonScript lines.
        /// </summary>
        protected bool _isMoonScript;

        public static readonly string MainScriptFileName = "main.lua";

        /// <summary>
        /// Path of the MoonScript compiler used by ConvertToMoonScriptError; when no file exists
        /// there, errors keep their Lua positions.
        /// </summary>
        private const string moonScriptCommandPath = "/usr/local/bin/moonc";

        // for cleanup
        protected Script _script;
        /// <summary>
        /// Global Lua values read after main.lua runs. They are not read if loading throws, and
        /// DoCallback ignores any that are null or not functions.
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
        /// GameObjects and font atlases made for the script; Cleanup releases each one according to
        /// its kind.
        /// </summary>
        protected List<object> _createdObjects;
        /// <summary>
        /// Timer ids returned by set_interval and set_timeout, cancelled by Cleanup.
        /// </summary>
        protected List<int> _createdIntervals;
        protected List<int> _createdTimeouts;
        /// <summary>
        /// Unity layer given to every GameObject the factory methods below create.
        /// </summary>
        protected int _layer;
        /// <summary>
        /// Registers types with MoonSharp's UserData so values of these types can cross into Lua,
        /// and routes Lua print output to the debug log with a prefix. The extension registrations
        /// let Lua call those extension methods on Bounds and LTDescr values. Registration has to
        /// happen before scripts receive these types through the globals set in the instance Init.
        /// </summary>
        public static void Init()
        {
            Script.DefaultOptions.DebugPrint = (string s) => {
                log.Debug("[MotionScript] " + s);
            };
            UserData.RegisterType<Vector3>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<Quaternion>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<Bounds>(InteropAccessMode.LazyOptimized);
            UserData.RegisterExtensionType(typeof(BoundsExtesions), InteropAccessMode.LazyOptimized);
            UserData.RegisterType<UnityEngine.Random>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<CameraFacade>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<LTDescr>(InteropAccessMode.LazyOptimized); // LeanTween にわたすために必要
            UserData.RegisterType<LeanTweenType>(InteropAccessMode.LazyOptimized); // LeanTween にわたすために必要
            UserData.RegisterExtensionType(typeof(LTDescrExtension), InteropAccessMode.LazyOptimized);
            UserData.RegisterType<LyricElement>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<BeatInfo>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<SegmentInfo>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<LyricData>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<LyricTextMesh>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<LyricTextMeshOrigin>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<HorizontalAlign>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<VerticalAlign>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<SequencerFacade>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<FontFacade>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<TextMeshFacade>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<CompositeFontOption>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<CharType>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<ShapeMeshFacade>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<TransformFacade>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<WindingRule>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<ShapeMeshBuilder.LineCaps>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<ShapeMeshBuilder.LineJoins>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<MaterialType>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<MicrophoneInput>(InteropAccessMode.LazyOptimized);
            UserData.RegisterType<MathUtils>(InteropAccessMode.LazyOptimized);
        }

        /// <summary>
        /// Only records the directory and detects MoonScript by the presence of main.moon; no
        /// script runs until Init.
        /// </summary>
        public ScriptingBridge(string scriptDirectoryPath)
        {
            log.InfoFormat("MotionScript started in directory {0}", scriptDirectoryPath);
            _scriptDirectoryPath = scriptDirectoryPath;
            _isMoonScript = File.Exists(_scriptDirectoryPath + "/main.moon");
        }

        /// <summary>
        /// Sets up a fresh interpreter for one run. It subscribes to the sequencer when one is
        /// given, creates new tracking lists, exposes factories, enums and the camera to Lua, then
        /// executes main.lua. Syntax and runtime errors while loading are logged, not thrown. A
        /// non-null camera is required; a null sequencer or null data only leaves out the matching
        /// subscriptions and globals.
        /// </summary>
        public void Init(Sequencer sequencer, LyricData data, Camera camera, int layer)
        {
            IsFontLoaded = false;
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

            _createdObjects = new List<object>();
            _createdIntervals = new List<int>();
            _createdTimeouts = new List<int>();

            _script = new Script();

            // resolve require file path
            FileSystemScriptLoader scriptLoader = new FileSystemScriptLoader();
            // require("x") resolves to x.lua inside the script directory, with the module name put
            // in place of the question mark.
            scriptLoader.ModulePaths = new string[]{ Path.Combine(_scriptDirectoryPath, "?.lua")};
            _script.Options.ScriptLoader = scriptLoader;
            // These delegates act as constructors for Lua, so Vector3(1, 2, 3) in a script builds
            // a Unity vector.
            _script.Globals["Vector3"] = (Func<float, float, float, Vector3>)NewVector3;
            _script.Globals["Bounds"] = (Func<Bounds>)(() => new Bounds());
            // Assigning a Type exposes that type's static members and enum values to Lua under the
            // global name.
            _script.Globals["Random"] = typeof(UnityEngine.Random);
            _script.Globals["MathUtils"] = typeof(MathUtils);

            _camera = camera;
            // Scripts control the camera through this CameraFacade component, which is pointed at
            // the camera before it becomes the Camera global.
            CameraFacade cameraController = _camera.GetOrAddComponent<CameraFacade>();
            cameraController._camera = camera;
            _script.Globals["Camera"] = cameraController;
            _script.Globals["Node"] = (Func<string, TransformFacade>)NewNode;
            _script.Globals["EaseType"] = typeof(LeanTweenType);
            _script.Globals["Winding"] = typeof(WindingRule);
            _script.Globals["TextMeshOrigin"] = typeof(LyricTextMeshOrigin);
            _script.Globals["HorizontalAlign"] = typeof(HorizontalAlign);
            _script.Globals["VerticalAlign"] = typeof(VerticalAlign);
            _script.Globals["Materials"] = typeof(MaterialType);
            _script.Globals["AudioInput"] = typeof(MicrophoneInput);
            _script.Globals["CharType"] = typeof(CharType);
            _script.Globals["FontOption"] = (Func<CharType, string, float[], CompositeFontOption>)NewFontOption;
            _script.Globals["Font"] = (Func<string, string, Closure, FontFacade>)NewFont;
            _script.Globals["CompositeFont"] = (Func<List<CompositeFontOption>, string, Closure, FontFacade>)NewCompositeFont;
            _script.Globals["TextMesh"] = (NewTextMeshDelegate)NewTextMesh;
            _script.Globals["ShapeMesh"] = (Func<MaterialType, ShapeMeshFacade>)NewShapeMesh;
            _script.Globals["LineCap"] = typeof(ShapeMeshBuilder.LineCaps);
            _script.Globals["LineJoin"] = typeof(ShapeMeshBuilder.LineJoins);
            _script.Globals["ParticleSystem"] = (Action)NewParticleSystem;
            _script.Globals["tween_value"] = (Func<float, float, float, LTDescr>)TweenValue;
            // set_timeout and set_interval record their ids for Cleanup. clear_interval calls
            // Timer.ClearInterval directly, so a cleared id stays in _createdIntervals and is
            // cleared again during Cleanup.
            _script.Globals["set_timeout"] = (Func<float, Closure, int>)SetTimeout;
            _script.Globals["set_interval"] = (Func<float, Closure, int>)SetInterval;
            _script.Globals["clear_interval"] = (Action<int>)Timer.ClearInterval;

            _script.Globals["perlin_noise"] = (Func<float, float, float>)Mathf.PerlinNoise;

            if (sequencer != null)
            {
                // Scripts see the sequencer only through a SequencerFacade wrapped in a userdata.
                _script.Globals["sequencer"] = UserData.Create(new SequencerFacade(sequencer));
            }

            if (data != null)
            {
                _script.Globals["lyric_data"] = UserData.Create(data);
            }
            _layer = layer;

            try
            {
                // Running the main chunk defines the script's global callbacks. Any top-level code
                // in it runs now, after every global above is in place.
                _script.DoString(GetMainScriptCode());

                // store lua callback functions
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
            catch (SyntaxErrorException e)
            {
                // Logged with the position mapped to main.moon when possible. Init then returns
                // normally without reading the callback globals.
                log.Error(ConvertToMoonScriptError(e), e);
                
            }
            catch (ScriptRuntimeException e)
            {
                log.Error(ConvertToMoonScriptError(e), e);
            }
        }

        /// <summary>
        /// Reads main.lua from the script directory. A missing file makes File.ReadAllText throw an
        /// IO exception, which Init's two catch clauses do not handle.
        /// </summary>
        public string GetMainScriptCode()
        {
            var path = Path.Combine(_scriptDirectoryPath, MainScriptFileName);
            log.DebugFormat("Main script loaded from {0}", path);
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Forwards to the script's global update function and does nothing when the script defined
        /// none.
        /// </summary>
        public void Update()
        {
            DoCallback(_update);
        }

        /// <summary>
        /// Detaches every handler from the sequencer, then releases recorded resources by kind:
        /// GameObjects through Unity's Destroy, SDFFont and SDFFontSubsetAtlas through their own
        /// Destroy, and anything else is skipped. Pending timeouts and intervals are cancelled. The
        /// lists are then set to null, so the factories need another Init before they can run
        /// again.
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
            // リソース開放
            foreach (object component in _createdObjects)
            {
                if (component is GameObject)
                {
                    UnityEngine.Object.Destroy((GameObject)component);
                }
                else if (component is SDFFont)
                {
                    ((SDFFont)component).Destroy();
                }
                else if (component is SDFFontSubsetAtlas)
                {
                    ((SDFFontSubsetAtlas)component).Destroy();
                }
                
            }
            _createdObjects.Clear();
            _createdObjects = null;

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


        /// <summary>
        /// Segment events pass ev.Segment, line, word and character events pass ev.Element, and
        /// beat events pass ev.Beat as the one argument to the Lua callback.
        /// </summary>
        private void OnSegmentStart(object sender, LyricEventArgs ev)
        {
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

        /// <summary>
        /// Calls a cached Lua value only when it is a function, so callbacks the script never
        /// defined are ignored. MoonSharp converts the args to Lua values. A runtime error is
        /// logged here, so it does not propagate to whatever invoked the handler.
        /// </summary>
        private void DoCallback(DynValue function, params object[] args)
        {
            if (function != null && function.Type == DataType.Function)
            {
                try
                {
                    _script.Call(function, args);
                }
                catch (ScriptRuntimeException e)
                {
                    log.Error(ConvertToMoonScriptError(e), e);
                }
            }
        }


        private Vector3 NewVector3(float x = 0, float y = 0, float z = 0)
        {
            return new Vector3(x, y, z);
        }


        /// <summary>
        /// Creates an empty GameObject on the script's layer as a sibling of the camera, records it
        /// for Cleanup and returns a new TransformFacade on it for Lua.
        /// </summary>
        private TransformFacade NewNode(string name = "Node")
        {
            var node = new GameObject(name);
            node.layer = _layer;
            node.transform.parent = _camera.transform.parent;
            _createdObjects.Add(node);
            return node.AddComponent<TransformFacade>();
        }

        /// <summary>
        /// Builds one entry for CompositeFont from exactly four numbers in this order: base scale,
        /// baseline, vertical scale, horizontal scale. For example {1.0, 0.1, 1.0, 0.9} gives
        /// BaseScale 1.0, BaseLine 0.1, VerticalScale 1.0 and HorizontalScale 0.9. Any other count
        /// logs a message and returns a default option.
        /// </summary>
        private CompositeFontOption NewFontOption(CharType charType, string fontPath, float[] args)
        {
            if (args.Length != 4)
            {
                log.InfoFormat("NewSDFFontSubsetAtlasFontOption : argment number is wrong.");
                return new CompositeFontOption();
            }
            else
            {
                return new CompositeFontOption
                {
                    CharType = charType,
                    FontName = fontPath,
                    BaseScale = args[0],
                    BaseLine = args[1],
                    VerticalScale = args[2],
                    HorizontalScale = args[3],
                };
            }
        }

        /// <summary>
        /// Returns the facade at once while the atlas loads asynchronously. When loading finishes,
        /// the atlas is recorded for Cleanup, stored in the facade, IsFontLoaded becomes true, and
        /// the optional Lua callback receives the font. NewTextMesh reads font._atlas when it runs,
        /// so a mesh created before the callback gets whatever the field held at that time.
        /// </summary>
        private FontFacade NewCompositeFont(List<CompositeFontOption> options, string charset, Closure callback)
        {
            var font = new FontFacade();
            SDFFontLoader.Load(options.ToArray(), charset).Then((SDFFontSubsetAtlas atlas) =>
            {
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
        /// Same flow as NewCompositeFont, but loads a single named font for the given charset.
        /// </summary>
        private FontFacade NewFont(string fontName, string charset, Closure callback)
        {
            FontFacade font = new FontFacade();
            SDFFontLoader.Load(fontName, charset).Then((SDFFontSubsetAtlas atlas) =>
            {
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

        private delegate TextMeshFacade NewTextMeshDelegate(LyricElement element, FontFacade font, float size, LyricTextMeshOrigin origin, float tracking);

        /// <summary>
        /// Builds a lyric text mesh from the font's current atlas with the given size, origin and
        /// tracking. It places the mesh on the script's layer beside the camera, records its
        /// GameObject for Cleanup and returns a new TextMeshFacade wired to the mesh.
        /// </summary>
        private TextMeshFacade NewTextMesh(LyricElement element, FontFacade font, float size = 100, LyricTextMeshOrigin origin = LyricTextMeshOrigin.TopLeft, float tracking = 0)
        {
            var textMesh = LyricTextMesh.Create(element, font._atlas, size, origin, tracking);
            textMesh.gameObject.layer = _layer;
            textMesh.transform.parent = _camera.transform.parent;
            _createdObjects.Add(textMesh.gameObject);
            var facade = textMesh.gameObject.AddComponent<TextMeshFacade>();
            facade._mesh = textMesh;
            return facade;
        }

        /// <summary>
        /// Returns null when there is no camera. Each MaterialType gets a new Material from its own
        /// shader. Black and White share one color shader and differ in the _Color set, and Debug
        /// uses Unlit/Color in yellow. A value not listed leaves material null.
        /// </summary>
        private ShapeMeshFacade NewShapeMesh(MaterialType materialType = MaterialType.Black)
        {
            if (_camera == null)
            {
                return null;
            }
            Material material = null;
            switch (materialType)
            {
                case MaterialType.Black:
                    material = new Material(Shader.Find("Lyric Speaker/Color"));
                    material.SetColor("_Color", Color.black);
                    break;
                case MaterialType.White:
                    material = new Material(Shader.Find("Lyric Speaker/Color"));
                    material.SetColor("_Color", Color.white);
                    break;
                case MaterialType.Invert:
                    material = new Material(Shader.Find("Lyric Speaker/Invert"));
                    break;
                case MaterialType.Mask:
                    material = new Material(Shader.Find("Lyric Speaker/Mask"));
                    break;
                case MaterialType.Texture:
                    material = new Material(Shader.Find("Lyric Speaker/Texture"));
                    break;
                case MaterialType.Debug:
                    material = new Material(Shader.Find("Unlit/Color"));
                    material.SetColor("_Color", Color.yellow);
                    break;
                default:
                    break;
            }

            GameObject mesh = new GameObject("ShapeMesh");
            mesh.layer = _layer;
            mesh.transform.parent = _camera.transform.parent;
            _createdObjects.Add(mesh);

            ShapeMeshFacade shapeMeshFacade = mesh.AddComponent<ShapeMeshFacade>();
            // The facade's builder mesh is assigned as the filter's sharedMesh, so changes made to
            // that mesh through the facade are what the renderer draws.
            shapeMeshFacade.Init(new ShapeMeshBuilder(null), material, _scriptDirectoryPath);
            MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            MeshFilter filter = mesh.AddComponent<MeshFilter>();
            filter.sharedMesh = shapeMeshFacade.Builder.Mesh;
            return shapeMeshFacade;
        }


        /// <summary>
        /// Instantiates the particle prefab from Resources on the script's layer and records it for
        /// Cleanup. The final parent is the camera itself, so the particles move with it. Nothing
        /// is returned to Lua.
        /// </summary>
        private void NewParticleSystem()
        {
            GameObject system = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Motions/Particles/Floating Dots"));
            system.layer = _layer;
            system.transform.parent = _camera.transform.parent;
            _createdObjects.Add(system);
            system.transform.parent = _camera.transform;
        }

        /// <summary>
        /// Starts a LeanTween value tween from "from" to "to" over "duration", using the camera's
        /// parent as its target object. The LTDescr is returned so Lua can configure the tween
        /// further.
        /// </summary>
        private LTDescr TweenValue(float from, float to, float duration)
        {
            return LeanTween.value(_camera.transform.parent.gameObject, from, to, duration);
        }



        /// <summary>
        /// Wraps the Lua closure so a runtime error inside it is logged and does not escape from
        /// the timer. The id is recorded so Cleanup can cancel the timeout.
        /// </summary>
        private int SetTimeout(float delay, Closure callback)
        {
            int id = Timer.SetTimeout(delay, () => {
                try
                {
                    callback.Call();
                }
                catch (ScriptRuntimeException e)
                {
                    log.Error(ConvertToMoonScriptError(e), e);
                }
            });
            _createdTimeouts.Add(id);
            return id;
        }

        /// <summary>
        /// Same wrapping as SetTimeout, for a repeating timer whose id Cleanup cancels.
        /// </summary>
        private int SetInterval(float delay, Closure callback)
        {
            int id = Timer.SetInterval(delay, () => {
                try
                {
                    callback.Call();
                }
                catch (ScriptRuntimeException e)
                {
                    log.Error(ConvertToMoonScriptError(e), e);
                }
            });
            _createdIntervals.Add(id);
            return id;
        }


        /// <summary>
        /// Turns an interpreter error into a log message. For plain Lua, a missing moonc, or a
        /// message without a line number, the decorated message is returned unchanged. Otherwise
        /// the Lua line is looked up in the line map that moonc prints for main.moon, and the
        /// matching MoonScript position replaces the Lua position.
        /// </summary>
        string ConvertToMoonScriptError(InterpreterException exception)
        {
            if (!_isMoonScript)
            {
                return exception.DecoratedMessage;
            }
            if (!File.Exists(moonScriptCommandPath))
            {
                log.WarnFormat("There is no moonc command -> {0}", moonScriptCommandPath);
                return exception.DecoratedMessage;
            }
            
            // Takes the first number that follows a colon and an opening parenthesis; a message
            // containing ":(12,4-9)" gives 12.
            var matches = Regex.Matches(exception.DecoratedMessage, "\\:\\((\\d+)");
            if (matches.Count == 0)
            {
                log.WarnFormat("Error line number not found");
                return exception.DecoratedMessage;
            }

            var luaLineNo = int.Parse(matches[0].Groups[1].Value);

            // Each single quote in the path becomes '\'' so the path can sit inside the
            // single-quoted argument below; /a/b'c turns into /a/b'\''c.
            var quotedDirectoryPath = _scriptDirectoryPath.Replace("'", "'\\''");
            var proc = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = moonScriptCommandPath,
                    Arguments = string.Format("-X '{0}/main.moon'", quotedDirectoryPath),
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WorkingDirectory = Application.dataPath + "/..",
                    UseShellExecute = false
                }
            };
            proc.Start();
            var text = proc.StandardOutput.ReadToEnd();
            var pattern = string.Format(@"\d+\s+{0}:\[ .+? \] >> (\d+:\[ .+? \])", luaLineNo);
            matches = Regex.Matches(text, pattern);
            if (matches.Count == 0)
            {
                log.WarnFormat("Corresponding MoonScript line not found. (Lua error line number is {0})", luaLineNo);
                return exception.DecoratedMessage;
            }
            // Joins the captured MoonScript position with the undecorated message, giving for
            // example "5:[ x = 1 ]: attempt to call a nil value".
            return matches[0].Groups[1] + ": " + exception.Message;
        }
    }
}
