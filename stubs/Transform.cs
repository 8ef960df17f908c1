// Stand-in for Unity's Transform and RectTransform: the parent/child tree, local and world
// position, rotation and scale, sibling order, LookAt, iterating children, and RectTransform's
// anchors and world corners. Own code, written from what the scripts call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parent_transform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// These are public fields here, where Unity has properties, so a line such as
        /// localPosition.x = 1 compiles and moves the transform in this stub but is rejected by the
        /// compiler in Unity.
        /// </summary>
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            parent_transform = old.parent_transform;
            if (parent_transform != null) parent_transform.children[parent_transform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parent_transform = this;
        }

        public Transform parent
        {
            get { return parent_transform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == parent_transform) return;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (parent_transform == null) { }
            else parent_transform.children.Remove(this);
            if (p == null) gameObject.scene_data = root.gameObject.scene_data;
            parent_transform = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (was != gameObject.activeInHierarchy) World.OnActiveChanged(gameObject, !was);
        }

        public Transform root { get { return parent_transform == null ? this : parent_transform.root; } }

        /// <summary>
        /// Every root gives 0 here, where Unity gives a root object its place among the scene's
        /// roots; SetSiblingIndex likewise leaves roots in place.
        /// </summary>
        public int GetSiblingIndex() { return parent_transform == null ? 0 : parent_transform.children.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            if (parent_transform == null) return;
            parent_transform.children.Remove(this);
            parent_transform.children.Insert(Mathf.Clamp(index, 0, parent_transform.children.Count), this);
        }

        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        public Vector3 position
        {
            get { return parent_transform == null ? localPosition : parent_transform.TransformPoint(localPosition); }
            set { localPosition = parent_transform == null ? value : parent_transform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent_transform == null ? localRotation : parent_transform.rotation * localRotation; }
            set { localRotation = parent_transform == null ? value : Quaternion.Inverse(parent_transform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parent_transform == null ? localScale : Vector3.Scale(parent_transform.lossyScale, localScale); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent_transform == null ? local : parent_transform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent_transform != null) p = parent_transform.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        /// <summary>
        /// Only this overload exists in the stub; Unity also has LookAt with a Transform target and
        /// with worldUp defaulting to Vector3.up.
        /// </summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = Vector2.zero;
        public Vector2 anchorMax = Vector2.one;
        public Vector2 sizeDelta = Vector2.zero;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get
            {
                var parent_rect = parent is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);
                var size = new Vector2(parent_rect.width * (anchorMax.x - anchorMin.x) + sizeDelta.x,
                    parent_rect.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
