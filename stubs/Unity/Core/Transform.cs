// Stand-in for Unity: Transform hierarchy (local and world position, rotation and scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;
        Transform parentField;
        internal readonly List<Transform> children = new();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 position
        {
            get => parentField is null ? localPos : parentField.TransformPoint(localPos);
            set => localPos = parentField is null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField is null ? localRot : parentField.rotation * localRot;
            set => localRot = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        /// <summary>
        /// Multiplies scales along the parent chain axis by axis and ignores rotation; Unity takes
        /// lossyScale from the world matrix, so results differ under rotated, non-uniformly scaled
        /// parents.
        /// </summary>
        public Vector3 lossyScale => parentField is null ? localScl : Vector3.Scale(parentField.lossyScale, localScl);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent => parentField;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Enumerates a copy of the child list, so reparenting inside a foreach still visits every
        /// child; Unity's enumerator indexes the live list and can skip children.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentField == newParent) return;
            Vector3 worldPos = position, scale = lossyScale;
            Quaternion worldRot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = newParent is null ? Vector3.one : newParent.lossyScale;
                localScl = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
            }
            if (!gameObject.isTemplate && wasActive != gameObject.activeInHierarchy)
                Engine.HierarchyActiveChanged(gameObject, !wasActive);
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPos + localRot * Vector3.Scale(localScl, point);
            return parentField is null ? p : parentField.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentField is null ? point : parentField.InverseTransformPoint(point);
            p = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(p.x, localScl.x), Div(p.y, localScl.y), Div(p.z, localScl.z));
        }

        public void SetPositionAndRotation(Vector3 worldPosition, Quaternion worldRotation)
        {
            position = worldPosition;
            rotation = worldRotation;
        }

        public void SetLocalPositionAndRotation(Vector3 newLocalPosition, Quaternion newLocalRotation)
        {
            localPos = newLocalPosition;
            localRot = newLocalRotation;
        }

        // Space.Self is the only space the game rotates in.
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
            => localRot = localRot * Quaternion.Euler(xAngle, yAngle, zAngle);

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current is null) return null;
            }
            return current;
        }
    }
}
