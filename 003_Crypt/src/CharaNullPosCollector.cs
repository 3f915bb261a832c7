/*
 * Collects reference points on a character, each a transform plus a local offset, and returns
 * their world positions on request. Start turns the serialized name and offset list into resolved
 * targets by searching descendants by name. With an empty list it makes one point at half the
 * character's height above this object's origin. Copy rebuilds another collector's list and
 * targets against that collector's own hierarchy. The camera angle and reference offset are plain
 * serialized values read through getters.
 */
using System;
using UnityEngine;
    public class CharaNullPosCollector : MonoBehaviour
    {
        /// <summary>
        /// Serialized form: a descendant's name and an offset in that transform's local space.
        /// </summary>
        [Serializable]
        public class TargetPosInfo
        {
            public string trans_name;

            public Vector3 pos;
        }

        /// <summary>
        /// Resolved form built by Start or Copy; offset_trans is null when no descendant had the
        /// name.
        /// </summary>
        public class TargetPos
        {
            public Transform offset_trans;

            public Vector3 pos;
        }

        [SerializeField]
        private TargetPosInfo[] m_trans_info;

        [SerializeField]
        private float m_camera_angleY;

        [SerializeField]
        private Vector3 m_camera_ref_offset = Vector3.up;

        private TargetPos[] m_trans_target;

        /// <summary>
        /// The array exists only after Start or Copy has run; reading it earlier throws.
        /// </summary>
        public int NullPosNum => m_trans_target.Length;

        public TargetPos[] TargetPosArray => m_trans_target;

        private void Start()
        {
            if (m_trans_info == null || m_trans_info.Length <= 0)
            {
                var charaLogic = base.gameObject.GetComponentInChildren<GameCharaLogic>();
                m_trans_target = new TargetPos[1];
                m_trans_target[0] = new TargetPos();
                m_trans_target[0].offset_trans = base.gameObject.transform;
                if (charaLogic != null)
                {
                    // Dividing by local Y scale cancels the scale TransformPoint applies later.
                    // Example: charaHeight 2 and scale.y 2 give local (0, 0.5, 0), which maps to 1
                    // unit up when only this object is scaled. Without GameCharaLogic the point
                    // stays at the origin.
                    m_trans_target[0].pos = Vector3.up * charaLogic.charaHeight * 0.5f / m_trans_target[0].offset_trans.localScale.y;
                }

                return;
            }

            // slot advances only for non-null entries, so null entries are skipped and trailing
            // cells stay null; GetPos returns zero for those.
            var slot = 0;
            m_trans_target = new TargetPos[m_trans_info.Length];
            foreach (var targetPosInfo in m_trans_info)
            {
                if (targetPosInfo != null)
                {
                    m_trans_target[slot] = new TargetPos();
                    m_trans_target[slot].offset_trans = FindNullPos(targetPosInfo.trans_name, base.transform);
                    m_trans_target[slot].pos = targetPosInfo.pos;
                    slot++;
                }
            }
        }

        /// <summary>
        /// No bounds or null checks here, unlike GetPos.
        /// </summary>
        public Transform GetOffsetTrans(int _index)
        {
            return m_trans_target[_index].offset_trans;
        }

        public Vector3 GetVector(int _index)
        {
            return m_trans_target[_index].pos;
        }

        /// <summary>
        /// An index out of range or an empty slot yields Vector3.zero. An unresolved transform logs
        /// an error and also yields zero. Otherwise the offset is taken from the transform's local
        /// space into world space.
        /// </summary>
        public Vector3 GetPos(int _index)
        {
            if (_index >= m_trans_target.Length || _index < 0)
            {
                return Vector3.zero;
            }

            if (m_trans_target[_index] == null)
            {
                return Vector3.zero;
            }

            if (m_trans_target[_index].offset_trans == null)
            {
                Debug.LogError("Not Exist Pos!!:" + m_trans_info[_index].trans_name);
                return Vector3.zero;
            }

            return m_trans_target[_index].offset_trans.TransformPoint(m_trans_target[_index].pos);
        }

        public float GetCameraRotY()
        {
            return m_camera_angleY;
        }

        public Vector3 GetCameraRefOffset()
        {
            return m_camera_ref_offset;
        }

        /// <summary>
        /// Fills _null_pos with this collector's setup, first running Start here if targets are not
        /// built yet. Of the two camera values only the angle is carried over.
        /// </summary>
        public void Copy(CharaNullPosCollector _null_pos)
        {
            if (m_trans_target == null)
            {
                Start();
            }

            var slot = 0;
            // The default single-point case leaves m_trans_info null or empty, so the target builds
            // its own default point.
            if (m_trans_info == null || m_trans_info.Length <= 0)
            {
                // An empty list makes the target's Start build its own single default point from
                // its own GameCharaLogic height.
                _null_pos.m_trans_info = new TargetPosInfo[0];
                _null_pos.m_camera_angleY = m_camera_angleY;
                _null_pos.Start();
                return;
            }

            _null_pos.m_trans_info = new TargetPosInfo[m_trans_info.Length];
            _null_pos.m_trans_target = new TargetPos[m_trans_target.Length];
            _null_pos.m_camera_angleY = m_camera_angleY;
            foreach (var targetPos in m_trans_target)
            {
                if (targetPos != null)
                {
                    _null_pos.m_trans_info[slot] = new TargetPosInfo();
                    _null_pos.m_trans_info[slot].trans_name = m_trans_info[slot].trans_name;
                    _null_pos.m_trans_info[slot].pos = m_trans_info[slot].pos;
                    _null_pos.m_trans_target[slot] = new TargetPos();
                    // The name is resolved under _null_pos's own transform, so the copy points at
                    // the other character's bones, not this one's.
                    _null_pos.m_trans_target[slot].offset_trans = _null_pos.FindNullPos(_null_pos.m_trans_info[slot].trans_name, _null_pos.transform);
                    _null_pos.m_trans_target[slot].pos = _null_pos.m_trans_info[slot].pos;
                    slot++;
                }
            }
        }

        /// <summary>
        /// Depth-first search over this transform and its active descendants; returns the first
        /// exact name match, or null.
        /// </summary>
        private Transform FindNullPos(string _name, Transform _trans)
        {
            var descendants = _trans.GetComponentsInChildren<Transform>();
            foreach (var descendant in descendants)
            {
                if (descendant.name == _name)
                {
                    return descendant;
                }
            }

            return null;
        }
    }
