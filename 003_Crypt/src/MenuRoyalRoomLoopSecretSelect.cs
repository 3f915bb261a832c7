/*
 * Runs the secret-story selection screen for the current princess. SetupList merges the common and
 * per-princess secret-story tables, keeps the entries that have a title for this princess, and
 * hands the count to a conveyor. The conveyor builds and destroys node objects on demand through
 * the AddItem and RemoveItem callbacks. Clicking a numbered node opens a yes/no window, and on yes
 * RunSecretTalk switches the UI, camera, shadows and character position into a secret-talk layout,
 * plays the talk, then puts back everything it saved. The "btn_sec_next" button reuses the
 * captured MenuTalk to play the next node's talk.
 */
using System.Collections.Generic;

/// <summary>
/// Relies on the shared main object for its UI roots, conveyor, yes/no window and camera settings,
/// and on m_chara for the camera.
/// </summary>
public class MenuRoyalRoomLoopSecretSelect : MenuRoyalRoomLoop
{
  private MenuRoyalRoomLoopSecretSelect.State m_state;
  /// <summary>
  /// Holds nodes in filtered list order; indices here match conveyor indices and numeric button
  /// names, not positions in the source tables.
  /// </summary>
  private MenuRoyalRoomLoopSecretSelect.NodeData[] m_node_array;
  /// <summary>
  /// These four camera values are saved once in LoopStart and written back after every secret talk,
  /// which undoes the talk camera setup.
  /// </summary>
  private float m_prev_camera_rate;
  private float m_prev_camera_slide;
  /// <summary>
  /// Index of the node whose talk is playing; the next button and IsOpenNextTalk both look at the
  /// node after it.
  /// </summary>
  private int m_cur_secret_talk_idx;
  /// <summary>
  /// Set by the ActionTalk setup callback in RunSecretTalk; RunNextSecrettalk uses it, so it only
  /// works after a talk has started.
  /// </summary>
  private MenuTalk m_menu_talk;
  private UnityEngine.Vector3 m_prev_camera_zoom_pos = UnityEngine.Vector3.zero;
  private UnityEngine.Vector3 m_prev_camera_zoom_from_ref = UnityEngine.Vector3.zero;
  /// <summary>
  /// Locked nodes get this number colour and the title colour below, in place of their usual label
  /// colours.
  /// </summary>
  private static readonly UnityEngine.Color LABEL_NUM_GLAY_COLOR = new UnityEngine.Color32(115, 93, 46, byte.MaxValue);
  private static readonly UnityEngine.Color LABEL_TITLE_GLAY_COLOR = new UnityEngine.Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

  protected override System.Collections.IEnumerator LoopStart(object[] _params)
  {
    MenuRoyalRoomLoop.main.SecretStoryMenuRoot.SetActive(true);
    this.SetupList();
    // Waits one frame after building the list before saving the camera state and fading in.
    yield return null;
    this.m_state = MenuRoyalRoomLoopSecretSelect.State.Select;
    this.m_prev_camera_rate = this.m_chara.CameraZoomRate;
    this.m_prev_camera_slide = this.m_chara.CameraSlideRate;
    this.m_prev_camera_zoom_pos = this.m_chara.CameraZoomToPos;
    this.m_prev_camera_zoom_from_ref = this.m_chara.CameraZoomFromRef;
    MenuFade.PlayFadeIn();
    while (MenuFade.IsPlaying())
      yield return null;
  }

  protected override System.Collections.IEnumerator LoopEnd()
  {
    this.m_state = MenuRoyalRoomLoopSecretSelect.State.End;
    MenuFade.PlayFadeOut();
    while (MenuFade.IsPlaying())
      yield return null;
    // The conveyor is reset and updated while the screen is faded out, and the root is only turned
    // off a frame later.
    MenuRoyalRoomLoop.main.SecretStoryConveyor.Reset(false, false);
    MenuRoyalRoomLoop.main.SecretStoryConveyor.ForceUpdate();
    yield return null;
    MenuRoyalRoomLoop.main.SecretStoryMenuRoot.SetActive(false);
  }

  private void SetupList()
  {
    // An empty or null table returns early, which leaves m_node_array null; AddItem, RemoveItem
    // and GetNode all check for that.
    GDSPrincessConfig.SecretStoryData[] secretStoryDataArray = this.CreateDataTable();
    if (secretStoryDataArray == null || secretStoryDataArray.Length <= 0)
      return;
    int length = secretStoryDataArray.Length;
    List<MenuRoyalRoomLoopSecretSelect.NodeData> nodeDataList = new List<MenuRoyalRoomLoopSecretSelect.NodeData>();
    for (int index = 0; index < length; ++index)
    {
      string titleText = secretStoryDataArray[index].GetTitleText(MenuRoyalRoomLoop.main.PrincessData.id);
      // Entries with no title for this princess are dropped. For example, with 5 entries and an
      // empty title at position 1, 4 nodes result and node 1 is table entry 2.
      if (!string.IsNullOrEmpty(titleText))
      {
        MenuRoyalRoomLoopSecretSelect.NodeData nodeData = new MenuRoyalRoomLoopSecretSelect.NodeData();
        nodeData.m_secret_story_data = secretStoryDataArray[index];
        nodeData.title_text = titleText;
        nodeDataList.Add(nodeData);
      }
    }
    this.m_node_array = nodeDataList.ToArray();
    MenuRoyalRoomLoop.main.SecretStoryConveyor.ObjectNum = this.m_node_array.Length;
    MenuRoyalRoomLoop.main.SecretStoryConveyor.CallbackFuncAddObject = new System.Action<int, UnityEngine.Transform>(this.AddItem);
    MenuRoyalRoomLoop.main.SecretStoryConveyor.CallbackFuncRemoveObject = new System.Action<int, UnityEngine.Transform>(this.RemoveItem);
    // The callbacks must be set before ForceUpdate, so the conveyor can create the visible nodes
    // at once.
    MenuRoyalRoomLoop.main.SecretStoryConveyor.ForceUpdate();
  }

  private GDSPrincessConfig.SecretStoryData[] CreateDataTable()
  {
    // Concatenates the common table and then the princess table. For example, 3 common and 2
    // princess entries give 5 slots, with the princess entries at indices 3 and 4. A missing table
    // adds nothing, and if both are missing the result is an empty array.
    GDSPrincessConfig.SecretStoryTbl commonTbl = GameDataManager.PrincessConfig.SearchSecretStoryTbl(GDSPrincessConfig.SECRET_STORY_COMMON_DATA_ID);
    GDSPrincessConfig.SecretStoryTbl princessTbl = GameDataManager.PrincessConfig.SearchSecretStoryTbl(MenuRoyalRoomLoop.main.PrincessData.id);
    int length = 0;
    if (commonTbl != null)
      length += commonTbl.GetDataNum();
    if (princessTbl != null)
      length += princessTbl.GetDataNum();
    GDSPrincessConfig.SecretStoryData[] destinationArray = new GDSPrincessConfig.SecretStoryData[length];
    int sourceArrayTopIndex = 0;
    if (commonTbl != null)
    {
      sourceArrayTopIndex = commonTbl.GetDataNum();
      System.Array.Copy(commonTbl.secret_story_list, destinationArray, sourceArrayTopIndex);
    }
    if (princessTbl != null)
      System.Array.Copy(princessTbl.secret_story_list, 0, destinationArray, sourceArrayTopIndex, princessTbl.GetDataNum());
    return destinationArray;
  }

  private void AddItem(int _idx, UnityEngine.Transform _parent)
  {
    if (this.m_node_array == null || _idx >= this.m_node_array.Length)
      return;
    // Names each node by its index padded to three digits, for example 7 becomes "007";
    // OnButtonClick reads the name back with uint.TryParse to find the node.
    MenuRoyalRoomScript.SecretStoryNode node = MenuRoyalRoomScript.SecretStoryNode.Copy(_idx.ToString("d3"), MenuRoyalRoomLoop.main.SecretStoryNodeTemplate);
    Common.Utility.ResetTransform(node.Parent.transform, _parent);
    // ResetTransform re-parents the copy, and the template's local position is applied again
    // afterwards.
    node.Parent.transform.localPosition = MenuRoyalRoomLoop.main.SecretStoryNodeTemplate.Parent.transform.localPosition;
    this.m_node_array[_idx].m_node = node;
    GDSPrincessConfig.SecretStoryData secretStoryData = this.m_node_array[_idx].m_secret_story_data;
    if (secretStoryData == null)
      return;
    // A node is locked when its story is not open at the princess's current flv. It gets a grey
    // background, the lock sprite, grey labels, and the lock title with need_flv in place of its
    // <FL> tag. It also loses its click method and plays the error sound.
    if (!secretStoryData.IsOpen(MenuRoyalRoomLoop.main.PrincessStatus.flv))
    {
      node.SprBack.color = new UnityEngine.Color32(127, 127, 127, byte.MaxValue);
      node.SprLock.gameObject.SetActive(true);
      node.LabelNumber.TopColor = MenuRoyalRoomLoopSecretSelect.LABEL_NUM_GLAY_COLOR;
      node.LabelNumber.BottomColor = MenuRoyalRoomLoopSecretSelect.LABEL_NUM_GLAY_COLOR;
      node.LabelTitle.TopColor = MenuRoyalRoomLoopSecretSelect.LABEL_TITLE_GLAY_COLOR;
      node.LabelTitle.BottomColor = MenuRoyalRoomLoopSecretSelect.LABEL_TITLE_GLAY_COLOR;
      node.LabelTitle.text = GameDataManager.SystemText.SearchTextString("royal_secret_lock_title");
      UILabelReplaceTag uilabelReplaceTag = node.LabelTitle.gameObject.AddComponent<UILabelReplaceTag>();
      if (uilabelReplaceTag != null)
        uilabelReplaceTag.AddReplace("<FL>", secretStoryData.need_flv.ToString());
      MenuCommonButton button = node.Parent.GetComponent<MenuCommonButton>();
      if (button != null)
      {
        button.MethodName = string.Empty;
        MenuCommonButtonSound buttonSound = node.Parent.GetComponent<MenuCommonButtonSound>();
        if (buttonSound != null)
          buttonSound.SoundIDOnClick = MenuUtil.SOUND_ID_ERROR;
      }
    }
    else
    {
      node.SprLock.gameObject.SetActive(false);
      node.LabelTitle.text = this.m_node_array[_idx].title_text;
    }
    // The displayed number is 1-based, so node 0 shows "1".
    node.LabelNumber.text = (_idx + 1).ToString();
  }

  private void RemoveItem(int _idx, UnityEngine.Transform _parent)
  {
    if (this.m_node_array == null || _idx < 0 || _idx >= this.m_node_array.Length || this.m_node_array[_idx].m_node == null)
      return;
    UnityEngine.Object.Destroy(this.m_node_array[_idx].m_node.Parent);
    // Clearing the reference lets a later AddItem at the same index build a fresh node, and stops
    // a second removal from destroying anything.
    this.m_node_array[_idx].m_node = null;
  }

  private MenuRoyalRoomLoopSecretSelect.NodeData GetNode(int _idx)
  {
    return this.m_node_array != null && _idx >= 0 && _idx < this.m_node_array.Length ? this.m_node_array[_idx] : null;
  }

  public override void OnButtonClick(UnityEngine.GameObject _obj)
  {
    if (_obj == null)
      return;
    if (string.Equals(_obj.name, "btn_sec_next"))
    {
      // Hides the camera that the talk's OnPreEnd callback turned on to show the next button.
      MenuRoyalRoomLoop.main.CameraSecretTalking.gameObject.SetActive(false);
      // The index is advanced before the lookup, so it moves on even when there is no next node to
      // play.
      int nextIdx = this.m_cur_secret_talk_idx + 1;
      this.m_cur_secret_talk_idx = nextIdx;
      MenuRoyalRoomLoopSecretSelect.NodeData node = this.GetNode(nextIdx);
      if (node != null && node.m_secret_story_data != null)
        this.LoopCoroutine(this.RunNextSecrettalk(node.m_secret_story_data.talk_id));
    }
    else
    {
      uint nodeIdx = 0;
      // Numeric names come from AddItem. A locked node still reaches this branch if its click is
      // routed here.
      if (uint.TryParse(_obj.name, out nodeIdx))
      {
        this.ShowDialog(nodeIdx);
      }
      else
      {
        string name = _obj.name;
        // Any other non-numeric name is ignored; only "BackButton" returns to the top loop.
        if (name != "BackButton")
          return;
        this.m_state = MenuRoyalRoomLoopSecretSelect.State.End;
        this.ChangeLoop(MenuRoyalRoomLoop.Loop.Top);
      }
    }
  }

  private void ShowDialog(uint _idx)
  {
    MenuRoyalRoomLoop.main.YesNoWin.ResetParam();
    MenuRoyalRoomLoop.main.YesNoWin.IsAutoResize = true;
    MenuRoyalRoomLoop.main.YesNoWin.IsUseBackDark = true;
    MenuRoyalRoomLoop.main.YesNoWin.WinText.text = GameDataManager.SystemText.SearchTextString("royal_secret_talk_dialog");
    // Reuses the replace tag already on the shared window label instead of adding another one each
    // time the dialog opens.
    UILabelReplaceTag replaceTag = GameManager.AddComponentNoDuplication<UILabelReplaceTag>(MenuRoyalRoomLoop.main.YesNoWin.WinText.gameObject);
    if (replaceTag != null && this.m_node_array != null && _idx < this.m_node_array.Length)
      replaceTag.AddReplace("<TITLE>", this.m_node_array[_idx].title_text);
    // The talk only starts when the window result is yes; declining returns to the list as it was.
    this.LoopCoroutine(MenuRoyalRoomLoop.main.YesNoWin.ShowWindow(), () =>
    {
      if (!MenuRoyalRoomLoop.main.YesNoWin.Result)
        return;
      this.LoopCoroutine(this.RunSecretTalk(_idx));
    });
  }

  private bool IsOpenNextTalk()
  {
    MenuRoyalRoomLoopSecretSelect.NodeData node = this.GetNode(this.m_cur_secret_talk_idx + 1);
    // True only when a next node exists, has story data and is open at the princess's current flv.
    return node != null && node.m_secret_story_data != null && node.m_secret_story_data.IsOpen(MenuRoyalRoomLoop.main.PrincessStatus.flv);
  }

  private System.Collections.IEnumerator RunSecretTalk(uint _idx)
  {
    if (this.m_node_array != null && _idx < this.m_node_array.Length && this.m_node_array[_idx].m_secret_story_data != null)
    {
      this.m_state = MenuRoyalRoomLoopSecretSelect.State.Talking;
      this.m_cur_secret_talk_idx = (int) _idx;
      uint talk_id = this.m_node_array[_idx].m_secret_story_data.talk_id;
      // Everything changed from here to the talk call is put back after the talk, in the block
      // below the wait.
      this.m_chara.ForceLookAtType = MenuRoyalRoomChara.LookAt.Both;
      MenuFade.PlayFadeOut();
      while (MenuFade.IsPlaying())
        yield return null;
      MenuRoyalRoomLoop.main.TopMenuRoot.gameObject.SetActive(true);
      MenuRoyalRoomLoop.main.AnimeList.VisibleAll(false, true);
      MenuMainStatus.PlayAnimeOut(0.25f);
      MenuRoyalRoomLoop.main.ParentSecretSelectPanel.SetActive(false);
      MenuRoyalRoomLoop.main.CommonMenuRoot.gameObject.SetActive(false);
      MenuRoyalRoomLoop.main.PanelSecretTalking.gameObject.SetActive(true);
      this.m_chara.CameraZoomRate = MenuRoyalRoomLoop.main.TalkCameraZoomRate;
      this.m_chara.CameraSlideRate = MenuRoyalRoomLoop.main.TalkCameraSlideRate;
      this.m_chara.CameraZoomToPos = MenuRoyalRoomLoop.main.SecretCameraPos;
      this.m_chara.CameraZoomFromRef = MenuRoyalRoomLoop.main.SecretCameraZoomFromRef;
      this.m_chara.CharaRot = UnityEngine.Quaternion.identity;
      this.m_chara.CameraDepth = MenuRoyalRoomChara.Depth.Secret;
      // The camera target is set from SecretCameraPos and then replaced by the configured secret
      // position for PlayerData.PrincessID, if that princess has a parameter entry.
      GDSPrincessConfig.Param param = GameDataManager.PrincessConfig.SearchParam(PlayDataManager.PlayerData.PrincessID);
      if (param != null)
        this.m_chara.CameraZoomToPos = param.cam_near_pos_secret;
      bool[] castSetting = null;
      // Saves each renderer's castShadows in the matching castSetting slot and turns shadows off;
      // null renderers keep a false slot and are skipped again when restoring.
      UnityEngine.Renderer[] charaRenderers = this.m_chara.GetComponentsInChildren<UnityEngine.Renderer>();
      if (charaRenderers != null)
      {
        int length = charaRenderers.Length;
        castSetting = new bool[length];
        for (int index = 0; index < length; ++index)
        {
          if (!(charaRenderers[index] == null))
          {
            castSetting[index] = charaRenderers[index].castShadows;
            charaRenderers[index].castShadows = false;
          }
        }
      }
      UnityEngine.GameObject mainChara = MenuRoyalRoomLoop.main.MainChara;
      UnityEngine.Vector3 charaPos = UnityEngine.Vector3.zero;
      // The main character is moved to SecretCharaPos for the talk; its old local position is kept
      // in charaPos and set back afterwards.
      if (mainChara != null)
      {
        charaPos = mainChara.transform.localPosition;
        mainChara.transform.localPosition = MenuRoyalRoomLoop.main.SecretCharaPos;
      }
      bool is_talk_end = false;
      // The setup callback captures the MenuTalk for the next button, limits its clipping area,
      // and sets OnPreEnd. OnPreEnd shows the next-button camera only when IsOpenNextTalk is true.
      this.LoopCoroutine(MenuRoyalRoomLoop.ActionTalk(talk_id, () => is_talk_end = true, talk =>
      {
        this.m_menu_talk = talk;
        talk.SetBounds(new UnityEngine.Bounds(new UnityEngine.Vector3(320f, -280f), new UnityEngine.Vector3(700f, 620f)));
        talk.SetClippingSoftness(new UnityEngine.Vector2(1f, 50f));
        talk.OnPreEnd = () =>
        {
          if (!this.IsOpenNextTalk())
            return;
          MenuRoyalRoomLoop.main.CameraSecretTalking.gameObject.SetActive(true);
          MenuLayerManager.SetTagInHierarchy(MenuRoyalRoomLoop.main.CameraSecretTalking.gameObject);
        };
      }, MenuTalk.Type.Secret, MenuTalk.BackGroundType.None));
      while (!is_talk_end)
        yield return null;
      MenuRoyalRoomLoop.main.SecretStoryMenuRoot.gameObject.SetActive(true);
      MenuRoyalRoomLoop.main.TopMenuRoot.gameObject.SetActive(false);
      MenuRoyalRoomLoop.main.CameraSecretTalking.gameObject.SetActive(false);
      MenuRoyalRoomLoop.main.AnimeList.VisibleAll(true, true);
      MenuMainStatus.PlayAnimeIn(0.25f);
      MenuRoyalRoomLoop.main.ParentSecretSelectPanel.SetActive(true);
      MenuRoyalRoomLoop.main.CommonMenuRoot.gameObject.SetActive(true);
      MenuRoyalRoomLoop.main.PanelSecretTalking.gameObject.SetActive(false);
      // Restores the zoom rate at 99% of the saved value, for example 1.0 becomes 0.99; the other
      // camera values are restored unchanged.
      this.m_chara.CameraZoomRate = this.m_prev_camera_rate * 0.99f;
      this.m_chara.CameraSlideRate = this.m_prev_camera_slide;
      this.m_chara.CameraZoomToPos = this.m_prev_camera_zoom_pos;
      this.m_chara.CameraZoomFromRef = this.m_prev_camera_zoom_from_ref;
      this.m_chara.CameraDepth = MenuRoyalRoomChara.Depth.Default;
      this.m_chara.ForceLookAtType = MenuRoyalRoomChara.LookAt.None;
      if (charaRenderers != null)
      {
        int length = charaRenderers.Length;
        for (int index = 0; index < length; ++index)
        {
          if (!(charaRenderers[index] == null))
            charaRenderers[index].castShadows = castSetting[index];
        }
      }
      if (mainChara != null)
        mainChara.transform.localPosition = charaPos;
      MenuFade.PlayFadeIn();
      while (MenuFade.IsPlaying())
        yield return null;
      this.m_state = MenuRoyalRoomLoopSecretSelect.State.Select;
    }
  }

  /// <summary>
  /// Loads the next talk text into the existing MenuTalk for the princess's chara_id, waits until
  /// loading ends, then starts it.
  /// </summary>
  private System.Collections.IEnumerator RunNextSecrettalk(uint _talk_id)
  {
    this.m_menu_talk.Princess_LoadTalkText(MenuRoyalRoomLoop.main.PrincessData.chara_id, _talk_id);
    while (this.m_menu_talk.IsLoading)
      yield return null;
    this.m_menu_talk.Normal_StartTalk();
  }

  private class NodeData
  {
    /// <summary>
    /// Null while the node is not built by the conveyor, which RemoveItem checks before destroying.
    /// </summary>
    public MenuRoyalRoomScript.SecretStoryNode m_node;
    public GDSPrincessConfig.SecretStoryData m_secret_story_data;
    public string title_text = string.Empty;
  }

  /// <summary>
  /// Select while the list is active, Talking during a secret talk, and End once leaving has begun.
  /// </summary>
  private enum State
  {
    Select,
    Talking,
    End,
  }
}
