/*
 * Holds per-part tint colors and UV-offset ranges for a character part and applies the colors to
 * the part's renderer materials. Awake caches mask components and renderers from this object and
 * its children and takes the object name as the part name. Update recolors the materials once each
 * time isUpdateColor is true, then clears the flag. ExecuteInEditMode makes this run in the editor
 * as well.
 */
using UnityEngine;
    [ExecuteInEditMode]
    public class CharaParts : MonoBehaviour
    {
        private string m_partsName;

        private CharaMeshMaskAttr[] m_meshMaskAttrs;

        private Renderer[] m_meshRenderers;

        [SerializeField]
        private string m_meshMaskAttrName = string.Empty;

        [SerializeField]
        private Color32 m_clr0 = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);

        [SerializeField]
        private Color32 m_clr1 = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0);

        [SerializeField]
        private Vector2 m_MatAnimeDefaultOffsetUV0 = Vector2.zero;

        [SerializeField]
        private Vector2 m_MatAnimeMinOffsetUV0 = Vector2.zero;

        [SerializeField]
        private Vector2 m_MatAnimeMaxOffsetUV0 = Vector2.zero;

        /// <summary>
        /// Starts true so the first Update applies the colors; setting it true again reapplies them
        /// on the next Update.
        /// </summary>
        private bool m_isUpdateColor = true;

        public string meshMaskAttrName => m_meshMaskAttrName;

        public Color32 clr0 => m_clr0;

        public Color32 clr1 => m_clr1;

        public Vector2 MatAnimeDefaultOffsetUV0 => m_MatAnimeDefaultOffsetUV0;

        public Vector2 MatAnimeMinOffsetUV0 => m_MatAnimeMinOffsetUV0;

        public Vector2 MatAnimeMaxOffsetUV0 => m_MatAnimeMaxOffsetUV0;

        public bool isUpdateColor
        {
            get
            {
                return m_isUpdateColor;
            }
            set
            {
                m_isUpdateColor = value;
            }
        }

        public string partsName
        {
            get
            {
                return m_partsName;
            }
            set
            {
                m_partsName = value;
            }
        }

        public CharaMeshMaskAttr[] meshMaskAttrs => m_meshMaskAttrs;

        public Renderer[] meshRenderers => m_meshRenderers;

        private void Awake()
        {
            // Only objects active at Awake are found, this one included; renderers added later are
            // not recolored.
            m_meshMaskAttrs = GetComponentsInChildren<CharaMeshMaskAttr>();
            m_meshRenderers = GetComponentsInChildren<Renderer>();
            partsName = base.gameObject.name;
        }

        private void Update()
        {
            if (m_isUpdateColor)
            {
                UpdateColor();
                m_isUpdateColor = false;
            }
        }

        /// <summary>
        /// Every material of every cached renderer goes to EditChara.UpdateColor with a fixed
        /// source color and clr0 and clr1. Renderer.materials returns per-renderer instances, so
        /// the shared materials are not edited.
        /// </summary>
        private void UpdateColor()
        {
            var srcColor = new Color32(byte.MaxValue, 194, 137, 0);
            foreach (var renderer in m_meshRenderers)
            {
                foreach (var targetMaterial in renderer.materials)
                {
                    EditChara.UpdateColor(targetMaterial, srcColor, clr0, clr1);
                }
            }
        }
    }
