// Stand-in for Unity's Transform and RectTransform: hierarchy, local and world position, scale, z rotation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>World math uses parent position, scale and rotation about z (all the 2D game needs).</summary>
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Vector3 localScl = Vector3.one;
        internal Vector3 localEuler;

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        internal Transform root { get { return parentT == null ? this : parentT.root; } }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentT) return;
            for (Transform t = newParent; t != null; t = t.parentT)
            {
                if (t == this) throw new InvalidOperationException("A transform can't be its own ancestor.");
            }
            Vector3 pos = position, scale = lossyScale, euler = eulerAngles;
            parentT?.children.Remove(this);
            parentT = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                eulerAngles = euler;
            }
            Engine.Refresh(this);
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localEuler; } set { localEuler = value; } }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.TransformPoint(localPos); }
            set { localPos = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Vector3 eulerAngles
        {
            get { return parentT == null ? localEuler : parentT.eulerAngles + localEuler; }
            set { localEuler = parentT == null ? value : value - parentT.eulerAngles; }
        }

        public Vector3 lossyScale
        {
            get { return parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl); }
        }

        static Vector3 RotateZ(Vector3 v, float degrees)
        {
            if (degrees == 0f) return v;
            double r = degrees * Math.PI / 180.0;
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPos + RotateZ(Vector3.Scale(localScl, p), localEuler.z);
            return parentT == null ? local : parentT.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentT == null ? p : parentT.InverseTransformPoint(p);
            q = RotateZ(q - localPos, -localEuler.z);
            return new Vector3(Div(q.x, localScl.x), Div(q.y, localScl.y), Div(q.z, localScl.z));
        }

        /// <summary>Moves along the object's own axes (Space.Self), as Unity's default.</summary>
        public void Translate(float x, float y, float z)
        {
            position += RotateZ(new Vector3(x, y, z), eulerAngles.z);
        }

        internal void CopyTo(Transform other)
        {
            other.parentT = parentT;
            other.children = children;
            other.localPos = localPos;
            other.localScl = localScl;
            other.localEuler = localEuler;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = other;
            foreach (Transform child in children) child.parentT = other;
        }
    }

    /// <summary>A UI transform; anchoredPosition is the local x/y (anchors and pivots at the centre).</summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPos.x, localPos.y); }
            set { localPos = new Vector3(value.x, value.y, localPos.z); }
        }
    }
}
