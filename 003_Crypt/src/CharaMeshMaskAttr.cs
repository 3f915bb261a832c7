/*
 * Shows or hides its own GameObject from a character mask: SetActive hides it when any mask
 * character appears in the serialized delete string. IsActive reports only the object's own flag,
 * not its parents'.
 */
using System;
using UnityEngine;
public class CharaMeshMaskAttr : MonoBehaviour
    {
        [SerializeField]
        private string m_meshMaskAttrDelName = string.Empty;

        public string meshMaskAttrDelName => m_meshMaskAttrDelName;
        public void SetActive(char[] _maskAttr)
        {
            var active = true;
            // Example: with "ab" stored, a mask holding 'b' hides the object, while a mask with
            // neither letter, or an empty mask, leaves it active.
            foreach (var value in _maskAttr)
            {
                if (meshMaskAttrDelName.IndexOf(value) >= 0)
                {
                    active = false;
                    break;
                }
            }

            gameObject.SetActive(active);
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }
    }
