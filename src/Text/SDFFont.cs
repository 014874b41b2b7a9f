/*
 * Loads font data from .lsf files in two stages and hands finished atlases to Unity callbacks.
 * SDFFontCache keeps one header-only SDFFont per name; LoadHeader reads the metrics and a table
 * mapping codepoints to file offsets. SDFFont.Load clones the cached font and runs LoadBody, which
 * seeks to and parses only the glyphs for the requested characters, so each caller gets its own
 * glyph set. SDFFontLoader builds an SDFFontSubsetAtlas on a worker thread. On a later Update, on
 * the main thread, it builds the texture, calls the subscribers and destroys its own GameObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using log4net;
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Text
{
    /// <summary>
    /// Loads font headers once, keyed by font name. GetFont runs on the loader threads, so it and
    /// HasCache hold the class's lock while they use the dictionary.
    /// </summary>
    public static class SDFFontCache
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SDFFontCache));
        /// <summary>
        /// Holds header-only fonts. Their CharMap and Glyphs stay null because Load clones a font
        /// before loading glyphs, leaving the shared instance untouched.
        /// </summary>
        private static readonly Dictionary<string, SDFFont> _cache = new Dictionary<string, SDFFont>();

        public static void Init()
        {
            // Lists only the first group of FontNames. The alias constants share these values and
            // so hit the same keys.
            var fonts = new string[] {
                FontNames.A_OTF_A1_MINCHO_STD_BOLD,
                FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD,
                FontNames.A_OTF_GOTHIC_BBB_PRO_MEDIUM,
                FontNames.A_OTF_GOTHIC_MB101_PRO_B,
                FontNames.A_OTF_GOTHIC_MB101_PRO_DB,
                FontNames.A_OTF_MIDASHI_GO_MB1_STD_DEBOLD,
                FontNames.A_OTF_MIDASHI_GO_MB31_PRO_MB31,
                FontNames.A_OTF_REIMIN_PRO_R,
                FontNames.A_OTF_RYUMIN_PRO_L_KL,
                FontNames.A_OTF_RYUMIN_PRO_R_KL,
                FontNames.MO_CLEARTONE_SG_DEMIBOLD,
                FontNames.MOT_MO_CITRINE_PRO_MEDIUM,
                FontNames.PIETRO_TEXT_REGULAR,
                FontNames.PRELUDE_MEDIUM,
                FontNames.VIBE_BOLD,
                FontNames.VIBE_COMPRESSED_BOLD,
                FontNames.WEARABLESANS_REGULAR,
            };
            foreach (var fontName in fonts) {
                SDFFont font;
                // A missing file or a bad format version skips that font only.
                try {
                    font = new SDFFont(fontName);
                    font.LoadHeader();
                }
                catch (ArgumentException ex) {
                    log.Error("Init", ex);
                    continue;
                }
                catch (NotSupportedException ex) {
                    log.Error("Init", ex);
                    continue;
                }
                // Add sits outside the try, so calling Init a second time throws on the first name
                // already cached.
                _cache.Add(fontName, font);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static bool HasCache(string fontName)
        {
            return _cache.ContainsKey(fontName);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static SDFFont GetFont(string fontName)
        {
            SDFFont font;
            // On a miss the font is built and its header read while the lock is held, so other
            // callers wait on the file read. Only a missing file returns null. A bad version or a
            // read error from LoadHeader propagates to the caller.
            if (!_cache.TryGetValue(fontName, out font)) {
                try {
                    font = new SDFFont(fontName);
                }
                catch (ArgumentException ex) {
                    log.Error("GetFont", ex);
                    return null;
                }
                font.LoadHeader();
                if (!_cache.ContainsKey(fontName)) {
                    _cache.Add(fontName, font);
                }
            }
            return font;
        }
    }

    public class SDFFont
    {
        private string _fontPath;
        private uint[] _charBinaryMap;

        /// <summary>
        /// LoadHeader rejects any file whose leading int32 differs from this value.
        /// </summary>
        public readonly int SUPPORTED_FORMAT = 2;

        /// <summary>
        /// Used by Clone, which fills in every header field and the path itself.
        /// </summary>
        public SDFFont()
        {
        }

        public SDFFont(string fontName)
        {
            // The name is a bare file stem: a font named x maps to x.lsf in the configured font
            // directory.
            var fontFilePath = Path.Combine(Config.General.FontDirectoryPath, fontName + ".lsf");
            if (!File.Exists(fontFilePath)) {
                throw new ArgumentException(string.Format("Font file doesn't exist. {0}", fontFilePath));
            }
            _fontPath = fontFilePath;
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SDFFont));

        /// <summary>
        /// SDFFontLoader.Init appends this character to every text, so it is always among the
        /// characters loaded.
        /// </summary>
        public static readonly char LAST_RESORT_CHAR = '?';

        public static SDFFont Load(string fontName, char[] targetChars)
        {
            var font = SDFFontCache.GetFont(fontName);
            if (font == null) {
                return null;
            }
            // Cloning keeps the cached instance header-only, so concurrent loads with different
            // character sets do not overwrite each other's glyphs.
            font = font.Clone();
            font.LoadBody(targetChars);
            return font;
        }

        public int Version { get; private set; }
        public string FamilyName { get; private set; }
        public string StyleName { get; private set; }
        public int UnitsPerEM { get; private set; }
        public float Ascender { get; private set; }
        public float Descender { get; private set; }
        public float LineHeight { get; private set; }
        public int PixelSize { get; private set; }
        public int Padding { get; private set; }

        public Dictionary<uint, uint> CharMap { get; private set; }
        public Dictionary<uint, SDFGlyph> Glyphs { get; private set; }

        public void LoadHeader()
        {
            using (var fs = new FileStream(_fontPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new BinaryReader(fs))
            {
                // The header is read in this order: int32 version, two length-prefixed strings,
                // uint16 units per em, three int16 metrics, int32 pixel size and int32 padding.
                // The metrics are divided by UnitsPerEM into em fractions; for example, an
                // ascender of 880 with 1000 units becomes 0.88.
                Version = reader.ReadInt32();
                if (Version != SUPPORTED_FORMAT) {
                    throw new NotSupportedException(string.Format("Format {0} is not supported in this version. (File: {1})", Version, _fontPath));
                }
                FamilyName = reader.ReadString();
                StyleName = reader.ReadString();
                UnitsPerEM = reader.ReadUInt16();
                Ascender = (float)reader.ReadInt16() / UnitsPerEM;
                Descender = (float)reader.ReadInt16() / UnitsPerEM;
                LineHeight = (float)reader.ReadInt16() / UnitsPerEM;
                PixelSize = reader.ReadInt32();
                Padding = reader.ReadInt32();

                // Seek charmap, however we have to load full mapping table because we don't know which char is required in advance,
                // consuming about 256KB. If more memory efficient, we could use sparse table to reduce memory usage, but large lookup
                // should be avoided for better runtime performance so whatever.
                var charmapSize = reader.ReadInt32();
                // Indexed directly by codepoint, covering 0 to 65534. An entry of 0 means the font
                // has no glyph for that codepoint, which LoadBody relies on. Each file entry
                // stores the codepoint in 64 bits, truncated here to 32.
                _charBinaryMap = new uint[65535]; // 2^16 - 1
                for (var i = 0; i < charmapSize; i++) {
                    var codepoint = (uint)reader.ReadUInt64();
                    var offset = reader.ReadUInt32();
                    _charBinaryMap[codepoint] = offset;
                }

                log.InfoFormat("Header loaded: {0}", ToString());
            }
        }

        private void LoadBody(char[] targetChars)
        {
            using (var fs = new FileStream(_fontPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new BinaryReader(fs))
            {
                var loadTargets = new Dictionary<uint, uint>(); // codepoint, offset
                for (var i = 0; i < targetChars.Length; i++) {
                    // Requires LoadHeader to have run, since the offset table comes from it.
                    // Characters with offset 0 are skipped, so GetGlyph later returns null for
                    // them. Add throws on a repeated character, so targetChars must hold each
                    // character only once.
                    var offset = _charBinaryMap[targetChars[i]];
                    if (offset > 0) {
                        loadTargets.Add((uint)targetChars[i], offset);
                    }
                }

                // Seek each glyph by using charmap to load required glyph with extreme efficiency
                var glyphs = new Dictionary<uint, SDFGlyph>(); // glyph index, glyph
                var charmap = new Dictionary<uint, uint>(); // codepoint, glyph index
                foreach (var pair in loadTargets) {
                    var glyph = new SDFGlyph();
                    // Offsets are absolute positions in the file; ParseBinary reads one glyph
                    // record starting there.
                    fs.Seek(pair.Value, SeekOrigin.Begin);
                    glyph.ParseBinary(reader);
                    // Two codepoints can share one glyph index. The glyph is then parsed again but
                    // only the first copy is kept, while both codepoints still map to it.
                    if (!glyphs.ContainsKey(glyph.GlyphIndex)) {
                        glyphs.Add(glyph.GlyphIndex, glyph);
                    }
                    charmap.Add(pair.Key, glyph.GlyphIndex);
                }

                // Assigned only after every glyph has been read, so a failure part-way leaves the
                // previous values in place.
                Glyphs = glyphs;
                CharMap = charmap;
            }
        }

        /**
         * 戻り値は水平方向のカーニング値 e.g. A, V(A)
         */
        public float GetKerningValue(uint leftGlyphIndex, uint rightGlyphIndex)
        {
            // Kerning pairs are stored on the right glyph, keyed by the left glyph's index. A
            // missing glyph or pair gives 0. Otherwise the raw value is scaled to em units; for
            // example, -80 with 1000 units per em gives -0.08. This needs a loaded body, since
            // Glyphs is null on a header-only font.
            SDFGlyph glyph;
            if (!Glyphs.TryGetValue(rightGlyphIndex, out glyph)) {
                return 0;
            }
            short value;
            if (!glyph.Kernings.TryGetValue(leftGlyphIndex, out value)) {
                return 0;
            }
            return (float)value / UnitsPerEM;
        }

        /**
         * グリフを返す。指定された文字がサポートされていなかった場合はnullになる。
         * 
         * 注意：AsianFontLoaderでSDFFontLoader.LAST_RESORT_CHARをロード対象文字として
         * いるため実質的に無力化できない。Lastresortがnullになってるのは'(a-otf-futo-go-b101-pro-bold-683)のみだが
         * これは全角英字来ないだろということでおそらく実務的には無視できるものと推定する。
         */
        public SDFGlyph GetGlyph(char c)
        {
            uint glyphIndex;
            // The char widens to its codepoint. The glyph index found in CharMap then selects the
            // glyph.
            if (!CharMap.TryGetValue(c, out glyphIndex)) {
                return null;
            }
            if (!Glyphs.ContainsKey(glyphIndex)) {
                return null;
            }
            return Glyphs[glyphIndex];
        }

        public float GetWhitespaceWidth()
        {
            var whitespaceGlyph = GetGlyph(' ');
            // Falls back to 0 when the space character was not among the loaded targets.
            return whitespaceGlyph == null ? 0 : whitespaceGlyph.AdvanceX;
        }

        public SDFFont Clone()
        {
            var copy = new SDFFont();
            copy.Version = Version;
            copy.FamilyName = FamilyName;
            copy.StyleName = StyleName;
            copy.UnitsPerEM = UnitsPerEM;
            copy.Ascender = Ascender;
            copy.Descender = Descender;
            copy.LineHeight = LineHeight;
            copy.PixelSize = PixelSize;
            copy.Padding = Padding;
            copy._fontPath = _fontPath;
            // Copies the offset table array. CharMap and Glyphs are left null for LoadBody to fill
            // on the copy.
            copy._charBinaryMap = (uint[])_charBinaryMap.Clone();
            return copy;
        }

        public void Destroy()
        {
            // Drops the loaded data. The offset table is gone too, so further body loading needs
            // LoadHeader again.
            CharMap = null;
            Glyphs = null;
            _charBinaryMap = null;
        }

        public override string ToString()
        {
            return String.Format("FamilyName: {0}, StyleName: {1}, Ascender: {2}, Descender: {3}, LineHeight: {4}, PixelSize: {5}, Padding: {6}, Glyphs.Count: {7}",
                FamilyName, StyleName, Ascender, Descender, LineHeight, PixelSize, Padding, Glyphs != null ? Glyphs.Count : 0);
        }
    }

    public class SDFFontLoader : MonoBehaviour
    {
        /// <summary>
        /// Guards _ready, which the worker thread sets and Update reads each frame.
        /// </summary>
        private readonly object _mutex = new object();

        private bool _ready = false;
        private SDFFontSubsetAtlas _atlas;
        private Exception _error;

        /// <summary>
        /// Raised once, from Update on the main thread, with the finished atlas.
        /// </summary>
        public event Action<SDFFontSubsetAtlas> OnLoaded;

        private static readonly ILog log = LogManager.GetLogger(typeof(SDFFontLoader));

        public static void Load(string fontName, string charsUsedInThisMesh, Action<SDFFontSubsetAtlas> callback)
        {
            var options = new CompositeFontOption[] {
                new CompositeFontOption() {
                    FontName = fontName
                }
            };
            Load(options, charsUsedInThisMesh, callback);
        }

        public static void Load(CompositeFontOption[] options, string charsUsedInThisMesh, Action<SDFFontSubsetAtlas> callback)
        {
            Load(new List<CompositeFontOption>(options), charsUsedInThisMesh, callback);
        }

        public static void Load(List<CompositeFontOption> options, string charsUsedInThisMesh, Action<SDFFontSubsetAtlas> callback)
        {
            // Each call creates its own host GameObject. Subscribing after Init starts the thread
            // is fine, because OnLoaded is only raised from Update on a later frame.
            var fontLoaderGameObject = new GameObject("SDFFontLoader");
            var loader = fontLoaderGameObject.AddComponent<SDFFontLoader>();
            loader.Init(options, charsUsedInThisMesh);
            loader.OnLoaded += callback;
        }

        public void Init(List<CompositeFontOption> options, string text)
        {
            _ready = false;
            _error = null;
            var thread = new Thread(delegate() {
                try {
                    // The atlas is built on the worker thread; only BuildTexture waits for Update
                    // on the main thread.
                    _atlas = new SDFFontSubsetAtlas(options, text + SDFFont.LAST_RESORT_CHAR);
                }
                catch (Exception ex) {
                    // _error is written without the lock. Update checks it only when _ready is
                    // false.
                    _error = ex;
                    return;
                }
                lock (_mutex) {
                    _ready = true;
                }
            });
            thread.Start();
        }

        private void Update()
        {
            lock (_mutex) {
                if (_ready) {
                    // With no subscribers OnLoaded is null and the call throws, which the catch
                    // logs. The finally always destroys the host, so this branch runs once.
                    _atlas.BuildTexture();
                    try {
                        OnLoaded(_atlas);
                    }
                    catch (Exception ex) {
                        log.Error(ex);
                    }
                    finally {
                        _atlas = null;
                        Destroy(gameObject);
                    }
                }
                else if (_error != null) {
                    // On failure the callback is never called. The exception is rethrown from
                    // Update so it surfaces on the main thread.
                    _atlas = null;
                    Destroy(gameObject);
                    throw _error;
                }
            }
        }
    }
}
