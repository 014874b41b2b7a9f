/*
 * Base component for lyric motions. Subclasses read the public lyric data, layer, camera and font
 * properties and override the empty line, word and beat hooks. Cleanup destroys the object after a
 * delay. The protected helpers create child objects on Layer under this transform.
 */
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Spark
{
    class BaseMotion : MonoBehaviour
    {
        public LyricData LyricData { get; set; }
        public int Layer { get; set; }
        public Camera DefaultCamera { get; set; }
        public SDFFontSubsetAtlas Font { get; set; }
        public float DefaultScreenWidth
        {
            // The width follows the camera aspect over a fixed 1080-unit height, e.g. aspect 16/9
            // gives 1920.
            get { return DefaultCamera.aspect * 1080f; }
        }
        public float DefaultScreenHeight
        {
            get { return 1080f; }
        }
        /// <summary>
        /// Subclasses scale H into line heights (H * 1.1f, H * 1.2f) and add T to vertical text
        /// offsets.
        /// </summary>
        public float T = 18f;
        public float H = 80f;
        /// <summary>
        /// Extra seconds added to the destroy delay when there is no next motion.
        /// </summary>
        protected float _overflow = 0.5f;

        public virtual void Init() {}

        public virtual void OnLineStart(LyricElement el) {}
        public virtual void OnWordStart(LyricElement el) {}
        public virtual void OnLineEnd(LyricElement el) {}

        public virtual void OnBeat(BeatInfo beatInfo) {}

        public virtual void Cleanup(Spark.MotionInfo nextMotionInfo = null)
        {
            // With a next motion whose Pre is 0.2 the delay is 0.5 s; with none it is 0.7 + 0.5 =
            // 1.2 s.
            float delay = (nextMotionInfo != null) ? (0.7f - nextMotionInfo.Pre)
                                                   : (0.7f + _overflow);

            LeanTween.delayedCall(gameObject, delay, () => {
                Destroy(gameObject);
            });
        }

        protected GameObject SetParent(GameObject go, Transform parent = null)
        {
            go.layer = Layer;
            // A null parent falls back to this motion's transform; passing false keeps the child's
            // local position, rotation and scale values unchanged.
            go.transform.SetParent(parent ?? transform, false);
            return go;
        }

        protected GameObject NewGameObject(string goName = "GameObject")
        {
            return SetParent(new GameObject(goName));
        }

        protected ShapeMesh NewShapeMesh(string goName = "ShapeMesh", Material material = null)
        {
            // When no material is passed, each call creates a new material from the "Lyric
            // Speaker/Color" shader.
            var mat = material ?? new Material(Shader.Find("Lyric Speaker/Color"));
            var shapeMesh = ShapeMesh.Create(mat);
            shapeMesh.gameObject.name = goName;
            SetParent(shapeMesh.gameObject);
            return shapeMesh;
        }

        public string TypeName
        {
            get
            {
                return GetType().Name;
            }
        }
    }
}
