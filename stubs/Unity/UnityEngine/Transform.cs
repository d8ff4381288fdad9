// Stand-in for Unity's Transform and RectTransform: the hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 localPosition_;
        internal Quaternion localRotation_ = Quaternion.identity;
        internal Vector3 localScale_ = Vector3.one;

        public Transform parent
        {
            get { return parent_; }
            set { SetParent(value, true); }
        }

        public Transform root => parent_ == null ? this : parent_.root;

        public int childCount => children.Count;

        public Vector3 localPosition
        {
            get { return localPosition_; }
            set { localPosition_ = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotation_; }
            set { localRotation_ = value; }
        }

        public Vector3 localScale
        {
            get { return localScale_; }
            set { localScale_ = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation_.eulerAngles; }
            set { localRotation_ = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_); }
            set { localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parent_ == null ? localRotation_ : parent_.rotation * localRotation_; }
            set { localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Multiplies the scales axis by axis and ignores rotation; Unity's lossyScale also folds
        /// in parent rotation, so the two differ under a rotated, unevenly scaled parent.
        /// </summary>
        public Vector3 lossyScale => parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_);

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition_, localRotation_, localScale_);
                return parent_ == null ? local : parent_.localToWorldMatrix * local;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition_ + localRotation_ * Vector3.Scale(localScale_, point);
            return parent_ == null ? p : parent_.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parent_ == null ? point : parent_.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation_) * (p - localPosition_), localScale_);
        }

        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parent_ || destroyed)
            {
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (parent_ != null)
            {
                parent_.children.Remove(this);
            }
            else
            {
                FrameRunner.RemoveRoot(gameObject);
            }
            parent_ = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                gameObject.sceneHandle = SceneManagement.SceneManager.GetActiveScene().handle;
                FrameRunner.AddRoot(gameObject);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale_ = Divide(worldScale, parentScale);
            }
            if (wasActive != gameObject.activeInHierarchy)
            {
                FrameRunner.PropagateActive(gameObject, !wasActive);
            }
        }

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parent_ == null ? FrameRunner.RootIndex(gameObject) : parent_.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parent_ == null)
            {
                // A root object keeps its place here, and so does a root given SetAsFirstSibling
                // or SetAsLastSibling; Unity reorders the scene's root objects instead.
                return;
            }
            parent_.children.Remove(this);
            parent_.children.Insert(Mathf.Clamp(index, 0, parent_.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>Finds a descendant by a name or a slash-separated path of names.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part && !child.destroyed)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public void Rotate(Vector3 eulers) => localRotation_ = localRotation_ * Quaternion.Euler(eulers);

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void Rotate(Vector3 axis, float angle) => localRotation_ = localRotation_ * Quaternion.AngleAxis(angle, axis);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                Rotate(eulers);
            }
            else
            {
                rotation = Quaternion.Euler(eulers) * rotation;
            }
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(dir, worldUp);
            }
        }

        /// <summary>
        /// Enumerates a copy of the children taken when the loop starts, so children added, removed
        /// or reparented during the loop do not change it; Unity walks the live child list.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>Swaps this Transform for a RectTransform holding the same place in the hierarchy.</summary>
        internal RectTransform ToRectTransform()
        {
            if (this is RectTransform rect)
            {
                return rect;
            }
            var r = new RectTransform
            {
                gameObject_ = gameObject_, parent_ = parent_, children = children,
                localPosition_ = localPosition_, localRotation_ = localRotation_, localScale_ = localScale_
            };
            gameObject_.components[0] = r;
            if (parent_ != null)
            {
                parent_.children[parent_.children.IndexOf(this)] = r;
            }
            foreach (Transform child in children)
            {
                child.parent_ = r;
            }
            return r;
        }
    }

    public enum Space
    {
        World,
        Self
    }

    /// <summary>A UI rectangle: anchors, pivot and size within the parent's rectangle (the screen at the root).</summary>
    public sealed class RectTransform : Transform
    {
        internal Vector2 anchorMin_ = new Vector2(0.5f, 0.5f);
        internal Vector2 anchorMax_ = new Vector2(0.5f, 0.5f);
        internal Vector2 pivot_ = new Vector2(0.5f, 0.5f);
        internal Vector2 sizeDelta_ = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return anchorMin_; }
            set { anchorMin_ = value; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMax_; }
            set { anchorMax_ = value; }
        }

        public Vector2 pivot
        {
            get { return pivot_; }
            set { pivot_ = value; }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDelta_; }
            set { sizeDelta_ = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition_.x, localPosition_.y) - AnchorReference(); }
            set { localPosition_ = (Vector3)(value + AnchorReference()) + new Vector3(0, 0, localPosition_.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return (Vector3)anchoredPosition + new Vector3(0, 0, localPosition_.z); }
            set { anchoredPosition = value; localPosition_.z = value.z; }
        }

        Vector2 ParentSize => parent_ is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);

        Vector2 ParentPivot => parent_ is RectTransform p ? p.pivot : new Vector2(0.5f, 0.5f);

        /// <summary>Where the anchors' reference point lies in the parent's local space, corrected by this pivot.</summary>
        Vector2 AnchorReference()
        {
            Vector2 size = ParentSize;
            var anchorMid = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            return Vector2.Scale(anchorMid - ParentPivot, size);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(anchorMax - anchorMin, ParentSize) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 delta = sizeDelta;
            int i = (int)axis;
            delta[i] = size - (anchorMax[i] - anchorMin[i]) * ParentSize[i];
            sizeDelta = delta;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }
    }
}
