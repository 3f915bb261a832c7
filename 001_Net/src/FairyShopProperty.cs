/*
 * Holds inspector-assigned references to a root object and the top, check and main objects of the
 * fairy shop screen.
 */
using UnityEngine;

/// <summary>
/// シップをペットショップに変更するのに追加したプロパティ　20130809
/// </summary>

public class FairyShopProperty : ComponentProperty
{

  #region serialize

  [SerializeField] public GameObject m_FairyShopTop;
  [SerializeField] public GameObject m_FairyShopCheck;
  [SerializeField] public GameObject m_FairyShopMain;

  [SerializeField] public GameObject m_Root;
  #endregion serialize
}
