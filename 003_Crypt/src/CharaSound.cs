/*
 * Owns a character's sound set for the object's lifetime: Awake picks a set name from the
 * character SE table when none is serialized. Start loads that set unless one is already assigned,
 * and OnDestroy unloads whichever set is held.
 */
using System;
using UnityEngine;
    public class CharaSound : MonoBehaviour
    {
        [SerializeField]
        private string m_loadSoundName;

        private SoundSet m_soundSet;

        public string loadSoundName
        {
            get
            {
                return m_loadSoundName;
            }
            set
            {
                m_loadSoundName = value;
            }
        }

        public SoundSet soundSet
        {
            get
            {
                return m_soundSet;
            }
            set
            {
                m_soundSet = value;
            }
        }

        private void Awake()
        {
            if (string.IsNullOrEmpty(m_loadSoundName) && GameDataManager.CharaSE != null)
            {
                // Strips "(Clone)" so an instantiated copy looks up the same entry as its source
                // object's name.
                var chara_name = base.name.Replace("(Clone)", string.Empty);
                m_loadSoundName = GameDataManager.CharaSE.GetCharaSoundSetName(chara_name, true);
            }
        }

        private void Start()
        {
            // A set assigned through soundSet before Start skips loading here, yet OnDestroy still
            // unloads it.
            if (m_soundSet == null && !string.IsNullOrEmpty(m_loadSoundName))
            {
                m_soundSet = SoundManager.LoadSoundSet(m_loadSoundName);
            }
        }

        private void OnDestroy()
        {
            if (m_soundSet != null)
            {
                SoundManager.UnloadSoundSet(m_soundSet);
                m_soundSet = null;
            }
        }
    }
