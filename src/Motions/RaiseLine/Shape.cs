using UnityEngine;

namespace LyricSpeaker.Motions.RaiseLine
{
    /// <summary>
    /// A shape object made by BaseMotion.MakeShape, with the mesh and material it owns.
    /// </summary>
    internal class Shape
    {
        private GameObject _obj;

        public Shape(GameObject obj)
        {
            _obj = obj;
        }

        public void Dispose()
        {
            Object.Destroy(_obj.GetComponent<MeshRenderer>().sharedMaterial);
            Object.Destroy(_obj.GetComponent<MeshFilter>().sharedMesh);
            Object.Destroy(_obj);
            _obj = null;
        }
    }
}
