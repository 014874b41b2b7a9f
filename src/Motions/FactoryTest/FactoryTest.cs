#if !(UNITY_IOS || UNITY_WSA) && LYRIC_SPEAKER_ENABLE_PREVIEW
using System;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Audio;
using LyricSpeaker.Graphics;
using LyricSpeaker.Net;

namespace LyricSpeaker.Motions.FactoryTest
{
    class Frame : MonoBehaviour
    {
        private Material _material;

        void Start()
        {
            var mesh = new LyricSpeaker.Graphics.ShapeMeshBuilder(null);
            mesh.Filled = true;
            float right = 838, top = 523;
            mesh.MoveTo(right, top);
            mesh.LineTo(right, -top);
            mesh.LineTo(-right, -top);
            mesh.LineTo(-right, top);
            mesh.LineTo(right, top);

            right = right - 1;
            top = top - 1;
            mesh.LineTo(right, top);
            mesh.LineTo(-right, top);
            mesh.LineTo(-right, -top);
            mesh.LineTo(right, -top);
            mesh.LineTo(right, top);

            mesh.Update();
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh.Mesh;
            var r = gameObject.AddComponent<MeshRenderer>();

            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.black);

            r.sharedMaterial = _material;
        }

        void OnDestroy()
        {
            Destroy(_material);
            _material = null;
        }
    }

    class Grid : MonoBehaviour
    {
        private Material _material;

        void Start()
        {
            var mesh = new LyricSpeaker.Graphics.ShapeMeshBuilder(null);
            mesh.Filled = false;
            mesh.LineWidth = 1;
            mesh.LineCap = ShapeMeshBuilder.LineCaps.Butt;

            for (int i = -828; i < 840; i += 36)
            {
                mesh.MoveTo(i + 0.5f, 504 + 1);
                mesh.LineTo(i + 0.5f, -504);
            }

            for (int i = -504; i < 525; i += 36)
            {
                mesh.MoveTo(-828, i + 0.5f);
                mesh.LineTo(828, i + 0.5f);
            }

            mesh.Update();
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh.Mesh;
            var r = gameObject.AddComponent<MeshRenderer>();

            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.black);

            r.sharedMaterial = _material;
        }

        void OnDestroy()
        {
            Destroy(_material);
            _material = null;
        }
    }

    class RectMesh : MonoBehaviour
    {
        private Material _material;

        public Color Color
        {
            get { return _material.GetColor("_Color"); }
            set { _material.SetColor("_Color", value); }
        }

        void Awake()
        {
            var mesh = new LyricSpeaker.Graphics.ShapeMeshBuilder(null);
            mesh.Filled = true;
            mesh.Rectangle(-200, 0, 400, 800);

            mesh.Update();
            gameObject.AddComponent<MeshFilter>().sharedMesh = mesh.Mesh;
            var r = gameObject.AddComponent<MeshRenderer>();

            _material = new Material(Shader.Find("Lyric Speaker/Color"));
            _material.SetColor("_Color", Color.black);

            r.sharedMaterial = _material;
        }

        void OnDestroy()
        {
            Destroy(_material);
            _material = null;
        }
    }

    class LevelMeter : MonoBehaviour
    {
        private GameObject _meter;
        private SDFTextMesh _dbText;
        private float _db;

        void Start()
        {
            var grey = new GameObject();
            grey.layer = gameObject.layer;
            grey.transform.SetParent(transform, false);
            var rect = grey.AddComponent<RectMesh>();
            rect.Color = new Color(0, 0, 0, 0.2f);
            grey.transform.localPosition = new Vector3(0, -400);

            var black = new GameObject();
            black.layer = gameObject.layer;
            black.transform.SetParent(transform, false);
            rect = black.AddComponent<RectMesh>();
            rect.Color = Color.black;
            black.transform.localPosition = new Vector3(0, -400);

            _meter = black;

            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD, "0123456789.-dbMute", (textmesh) =>
            {
                _dbText = textmesh;
                _dbText.gameObject.layer = gameObject.layer;
                _dbText.Size = 100;
                _dbText.Color = Color.black;
                _dbText.transform.SetParent(transform, false);
                _dbText.transform.localPosition = new Vector3(230, 0);
            });
        }

        void Update()
        {
            if (_dbText == null) return;

            var db = 20.0f * Mathf.Log10(MicrophoneInput.Loudness * 2f);
            if (float.IsNegativeInfinity(db))
            {
                _db = -96;
                _dbText.Text = "Mute";
                _meter.transform.localScale = new Vector3(1f, 0f);
            }
            else
            {
                _db += (db - _db) * 0.5f;
                _dbText.Text = string.Format("{0:f1}db", _db);
                _meter.transform.localScale = new Vector3(1f, MathUtils.Map(_db, -96, 0f, 0f, 1f, true));
            }
        }
    }

    class FirmwareInfoDisplay : MonoBehaviour
    {
        public Connectors.BaseConnector Connector;

        private SDFFont _font;
        private SDFTextMesh _text;

        void Start()
        {
            Connector.OnFirmwareInfo += OnFirmwareInfo;
            Connector.GetFirmwareInfo();
        }

        void OnFirmwareInfo(Connectors.FirmwareInfo info)
        {
            var infoText = string.Format("LS9 Version: {0}\nLS-Proxy Version: {1}\nLS-Unity Version: {2}\n\nRSSI: {3} dbm", 
                info.ls_ver, info.proxy_ver, Config.General.Manifest.buildNumber, info.rssi);

            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD, infoText, (textmesh) =>
            {
                _text = textmesh;
                _text.gameObject.layer = gameObject.layer;
                _text.Size = 100;
                _text.LineHeight = 1.2f;
                _text.Color = Color.black;
                _text.HorizontalAlign = HorizontalAlign.Center;
                _text.VerticalAlign = VerticalAlign.Middle;
                _text.transform.SetParent(transform, false);
                _text.Text = infoText;
                _text.BuildMesh();
                var bounds = _text.Bounds;
                var factor = 650f / Mathf.Max(bounds.size.x, bounds.size.y);
                _text.transform.localScale = Vector3.one * factor;
            });
        }

        void OnDestroy()
        {
            Connector.OnFirmwareInfo -= OnFirmwareInfo;

            if (_font != null)
            {
                _font.Destroy();
                _font = null;
            }
        }
    }

    class SendLogFiles : MonoBehaviour
    {
        private SDFFont _font;
        private SDFTextMesh _text;

        void Start()
        {
            LogSender.Send()
                .Catch((e) =>
                {
                    ShowResult("Sending failed.");
                })
                .Done((id) =>
                {
                    ShowResult(string.Format("Success!\nLog ID is {0}", id));
                });
        }

        void ShowResult(string text)
        {
            if (this == null) return;
            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD, text, (textmesh) =>
            {
                _text = textmesh;
                _text.gameObject.layer = gameObject.layer;
                _text.Size = 100;
                _text.LineHeight = 1.2f;
                _text.Color = Color.black;
                _text.HorizontalAlign = HorizontalAlign.Center;
                _text.VerticalAlign = VerticalAlign.Middle;
                _text.transform.SetParent(transform, false);
                _text.Text = text;
                _text.BuildMesh();
                var bounds = _text.Bounds;
                var factor = Mathf.Min(1f, 1300 / Mathf.Max(bounds.size.x, bounds.size.y));
                _text.transform.localScale = Vector3.one * factor;
            });
        }

        void OnDestroy()
        {
            if (_font != null)
            {
                _font.Destroy();
                _font = null;
            }
        }
    }

    class Never10 : MonoBehaviour
    {
        private SDFTextMesh _text;
        private float _lastTimestamp;
        private float _lastReceived;

        void Start()
        {
            SDFTextMesh.Build(FontNames.WHITNEY_SEMIBOLD_TABULAR_NUMBER, "0123456789.- Received:Current:", (textmesh) =>
            {
                _text = textmesh;
                _text.gameObject.layer = gameObject.layer;
                _text.transform.SetParent(transform, false);
                _text.Size = 200;
                _text.Color = Color.black;
                _text.transform.localPosition = new Vector3(-180, -50, 0);
            });
        }

        public void SetCurrent(float time)
        {
            _lastTimestamp = time;
            _lastReceived = Time.time;
        }

        void Update()
        {
            if (_text != null)
            {
                var diff = Time.time - _lastReceived;
                var time = _lastTimestamp + diff;
                _text.Text = time.ToString("F3");
            }
        }
    }

    public class FactoryTest : Rendering.LyricLayer
    {
        public static readonly string ARTIST = "Lyric Speaker Testing Team";

        private SDFFont _font;
        private Never10 _counter;

        public FactoryTest() { }

        public void Init(LyricSearchQuery trackInfo, Connectors.BaseConnector connector)
        {
            base.Init();

            var distance = 1050 / Mathf.Tan(this._camera.fieldOfView * Mathf.PI / 360f) / 2;
            this._camera.transform.position = new Vector3(0, 0, -distance);

            switch (trackInfo.title)
            {
                case "全黒":
                    this._camera.clearFlags = CameraClearFlags.SolidColor;
                    this._camera.backgroundColor = Color.black;
                    break;

                case "全白（透明）":
                    break;

                case "全グレー":
                    this._camera.clearFlags = CameraClearFlags.SolidColor;
                    this._camera.backgroundColor = Color.gray;
                    break;

                case "枠":
                    var frame = NewGameObject("Frame");
                    frame.AddComponent<Frame>();
                    break;

                case "格子":
                    var grid = NewGameObject("Grid");
                    grid.AddComponent<Grid>();
                    break;

                case "1 KHz Mic check":
                    var meter = NewGameObject("LevelMeter");
                    meter.AddComponent<LevelMeter>();
                    break;

                case "Firmware & Network info":
                    var firm = NewGameObject("FirmwareInfo");
                    var display = firm.AddComponent<FirmwareInfoDisplay>();
                    display.Connector = connector;
                    break;

                case "Send Log Files":
                    var logSender = NewGameObject("SendLogFiles");
                    logSender.AddComponent<SendLogFiles>();
                    break;

                case "Never Reach to The 10":
                    var time = NewGameObject("Never10");
                    _counter = time.AddComponent<Never10>();
                    break;

                case "Clear All Cache":
                    BestHTTP.Caching.HTTPCacheService.BeginClear();
                    LyricSpeaker.MotionScript.MotionScriptManager.ClearCache();
                    SetTitle("Cache Cleared!");
                    break;

                default:
                    SetTitle(trackInfo.title);
                    break;
            }
        }

        private void SetTitle(string text)
        {
            SDFTextMesh.Build(FontNames.A_OTF_GOTHIC_MB101_PRO_B, text, (SDFTextMesh title) =>
            {
                title.gameObject.layer = _id;
                title.transform.SetParent(transform, false);
                title.Size = 100;
                title.Color = Color.black;
                title.Text = text;
                title.HorizontalAlign = HorizontalAlign.Center;
                title.VerticalAlign = VerticalAlign.Middle;
                title.BuildMesh();
            });
        }

        public override void OnDestroy()
        {
            if (_font != null)
            {
                _font.Destroy();
                _font = null;
            }

            base.OnDestroy();
        }

        public override float CurrentTime
        {
            set
            {
                if (_counter != null)
                    _counter.SetCurrent(value);
            }
        }
    }
}
#endif
