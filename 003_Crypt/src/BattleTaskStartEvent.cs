/*
 * Stages the battle opening. Begin arranges the characters returned by
 * GetEnableBattleCharaAll(true, false) by height and width, and derives a framing position and
 * scale that it applies to both m_pos and the camera. Loop waits for a steady frame rate before
 * fading in, eases m_pos toward the framing, and runs a timeline from 1.7 seconds to 2 seconds: it
 * closes the enemy name, walks the controlled character in, and shows the item list. The task
 * finishes when the item list closes. End resets the camera and the character positions.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

//@
 //@ メニュー
 //@

/// <summary>
/// メニュー : バトル進行 : 開始演出.
/// </summary>
public class BattleTaskStartEvent : BattleTask
{
	private BattleChara m_ctrlChara;
	private BattleCamera m_btlCamera;
	private Transform m_pos;
	private Vector3 m_mainScale = Vector3.one;
	private MenuBattleMain m_menu;
	private float m_time = 0f;
	private bool m_is_showing_item_list = false;
	/// <summary>
	/// Display time requested for the obtained-item list, which also sets when the controlled
	/// character walks in.
	/// </summary>
	private static readonly float SHOW_OBTAIN_ITEM_LIST_SEC = 1.5f;
	private Vector3 m_charaPos;
	private bool m_is_closed_enemy_name = false;
	private Vector3 m_mainPos;
	private bool m_fadeIn = false;
	private bool m_isPlayBGM = true;

	public BattleTaskStartEvent(BattleCamera _btlCamera, Transform _startPos, MenuBattleMain _menu, bool _isPlayBGM) : base(TYPE.EVENT)
	{
		m_btlCamera	= _btlCamera;
		m_pos = _startPos;
		m_menu = _menu;
		m_isPlayBGM = _isPlayBGM;
	}

	//=============================================================================
	/**
	 * 開始.
	 */
	protected override bool Begin()
	{
		if (!BattleManager.IsEndLoadEnemy)
		{
			return false;
		}

		m_btlCamera.SetMovePos(m_pos, false);
		
		// Every character is hidden first. The controlled character is then shown but not drawn,
		// and moved 10 units along z so that it stays out of the shot.
		BattleManager.SetCharaActiveAll(false, false);
		m_ctrlChara = BattleManager.GetBattleChara (BattleManager.GetCurrentCharaID ());
		if (m_ctrlChara != null)
		{
			m_ctrlChara.gameObject.SetActive (true);
			m_ctrlChara.gameChara.ChangeEnableDraw(false);
			m_charaPos = m_ctrlChara.transform.position;
			// The original position is kept in m_charaPos, and Loop walks the character back to
			// it.
			m_ctrlChara.transform.position = m_charaPos + new Vector3(0f, 0f, 10f);
		}
		BattleChara[] _btlArr = BattleManager.GetEnableBattleCharaAll (true, false);
		// _idxAry holds indices into _btlArr, sorted tallest first by the pairwise swap below, so
		// _idxAry[0] is the tallest character.
		UInt32[] _idxAry = new UInt32[_btlArr.Length];
		for (int i = 0; i < _btlArr.Length; i++)
		{
			_btlArr[i].transform.localEulerAngles = Vector3.zero;
			_idxAry[i] = (UInt32)i;
		}
		for(int i = 0; i < _btlArr.Length; i++)
		{
			for(int j = i + 1; j < _btlArr.Length; j++)
			{
				if(_btlArr[_idxAry[i]].charaHeight < _btlArr[_idxAry[j]].charaHeight)
				{
					UInt32 _tmp = _idxAry[i];
					_idxAry[i] = _idxAry[j];
					_idxAry[j] = _tmp;
				}
			}
		}
		// The tallest height sets the framing height, at 0.4 of that height.
		float _height = _btlArr[_idxAry[0]].charaHeight;

		float _length = 0f;
		float _z = -7f;
		// With three or more characters, the three tallest are placed. The tallest stands at
		// (0,0,-7), and the next two stand on opposite sides. Each x offset is 0.75 times the
		// larger of half the first one's width and its own width. z steps back by accumulated
		// widths.
		if(_btlArr.Length >= 3)
		{
			BattleChara _bt = _btlArr[_idxAry[0]];
			_bt.transform.position = new Vector3(0f, 0f, _z);
			float _harf_width = _bt.charaWidth * 0.5f;
			float _pos_z = _bt.charaWidth;
			_bt = _btlArr[_idxAry[1]];
			// The side follows the sign of the character's current x, and the third character
			// mirrors it.
			float _dir = _bt.transform.position.x >= 0 ? 1f : -1f;
			_pos_z += _bt.charaWidth;
			float _width = _harf_width;
			if(_width < _bt.charaWidth) {
				_width = _bt.charaWidth;
			}
			_bt.transform.position = new Vector3(_width * 0.75f * _dir, 0f, _pos_z + _z);
			_pos_z += _bt.charaWidth;
			_bt = _btlArr[_idxAry[2]];
			_width = _harf_width;
			if(_width < _bt.charaWidth) {
				_width = _bt.charaWidth;
			}
			_bt.transform.position = new Vector3(-_width * 0.75f * _dir, 0f, _pos_z + _z);
			_pos_z += _bt.charaWidth;
			// _length is half the summed widths, measured from _z.
			_length = _pos_z * 0.5f;
		}
		else if(_btlArr.Length == 2)
		{
			BattleChara _bt = _btlArr[_idxAry[0]];
			float _pos_z = _bt.charaWidth;
			float _dir = _bt.transform.position.x >= 0 ? 1f : -1f;
			// Two characters: with widths 4 and 2 and _dir 1, they land at (2,0,-7) and (-1,0,-1).
			// That gives _pos_z 8, _length 4, m_mainPos z -3 and a scale z of 8.4.
			_bt.transform.position = new Vector3(_bt.charaWidth * 0.5f * _dir, 0f, _z);
			_bt = _btlArr[_idxAry[1]];
			_pos_z += _bt.charaWidth;
			_bt.transform.position = new Vector3(_bt.charaWidth * -0.5f * _dir, 0f, _pos_z + _z);
			_pos_z += _bt.charaWidth;
			_length = _pos_z * 0.5f;
		}
		else
		{
			BattleChara _bt = _btlArr[_idxAry[0]];
			_bt.transform.position = new Vector3(0f, 0f, _z);
			_length += _bt.charaWidth;
		}


		// The target framing is centred at _length past _z. Its z scale is 2.1 times _length, and
		// m_pos starts at 2.5 times that, so Loop eases it down.
		m_mainPos = new Vector3(0f, _height * 0.4f, _length + _z);
		float _mainScaleZ = _length * 2.1f;
		m_mainScale = new Vector3(1f, 1f, _mainScaleZ);

		Debug.Log("Height=" + _height + " Center=" + _length + " Length=" + _mainScaleZ);
		m_pos.transform.position = m_mainPos;
		m_pos.transform.localScale = new Vector3(1f, 1f, _mainScaleZ * 2.5f);
		m_btlCamera.transform.position = m_pos.transform.position;
		m_btlCamera.transform.rotation = m_pos.transform.rotation;
		m_btlCamera.transform.localScale = m_pos.transform.localScale;

		foreach (BattleChara _bt in _btlArr)
		{
			_bt.PlayNormalAction(0f);
			_bt.PlayFreeAction("idl100", true, 0.5f);
			// Each character gets a random delay of up to 1.5 seconds so that their idle motions
			// are out of step.
			_bt.SetActionDelay(BattleManager.RandRange(0f, 1.5f));

			BattleCharaData _btData = BattleManager.GetBattleData(_bt.charaId);
			if (_btData.isHuntTarget || _btData.isLuckyMonter || _btData.MedamaMonster > 0)
			{
				m_menu.SetupStartTargetTelop(_bt.charaId, _btData.isHuntTarget, _btData.isLuckyMonter, _btData.MedamaMonster);
			}
		}
		MapManager.EnableLightAll();
		return true;
	}

	//=============================================================================
	/**
	 * 進行.
	 */
	protected override bool Loop()
	{
		m_time += Time.deltaTime;


		if(!m_fadeIn){
			// The fade-in waits at least 0.25 seconds, then until a frame shorter than 0.05
			// seconds or 4 seconds in total.
			if(m_time >= 0.25f)
			{
				if(Time.deltaTime < 0.05f || m_time >= 4f)
				{
					Debug.Log("StartBattleEvent() Time=" + m_time + " DeltaTime=" + Time.deltaTime);
					MenuFade.PlayFadeIn(false,MenuFade.FadeDepth.Top);
					m_fadeIn = true;
					if (m_isPlayBGM) {
						BattleManager.PlayBattleBGM();
					}
					
					if(!BattleManager.IsGrandBossBattle() || BattleManager.GetGrandBossPhase() == 0 || BattleManager.IsShowBossName()) {
						m_menu.ShowEnemyName(1.7f, 0.5f);
					}
					// The timer restarts at the fade-in, so the 1.7 second and 2 second marks
					// below count from the fade.
					m_time = 0f;
				}else{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		// _f equals 2 / deltaTime, so each frame closes deltaTime/2 of the remaining gap. At 30
		// fps that is 1/60 of it.
		float _f = 60f / (Time.deltaTime * 30);
		m_pos.position = (m_mainPos - m_pos.position) / _f + m_pos.position;
		m_pos.localScale = (m_mainScale - m_pos.localScale) / _f + m_pos.localScale;

		// The enemy name is closed only if the item list object is set up, but the flag is set
		// either way, so it is checked once.
		if (m_time >= 1.7f)
		{
			if (m_menu.IsSetuppedItemListObject() && !m_is_closed_enemy_name)
			{
				m_menu.CloseEnemyName();
			}
			m_is_closed_enemy_name = true;
		}
		// After 1.7 seconds plus the list's show time, the controlled character reappears 3.5
		// along z and 0.5 along -x from its saved position and walks back. Clearing m_ctrlChara
		// makes this happen once.
		if (m_time >= (1.7f + m_menu.GetObtainItemListShowSec(SHOW_OBTAIN_ITEM_LIST_SEC)))
		{
			if (m_ctrlChara != null)
			{
				m_menu.EndShowStartTargetTelop();
				m_ctrlChara.gameObject.SetActive(true);
				m_ctrlChara.transform.position = m_charaPos + new Vector3(-0.5f, 0f, 3.5f);
				m_ctrlChara.NowMovePos = m_ctrlChara.transform.position;
				m_ctrlChara.PlayMoveAction(m_charaPos, true, true);
				m_ctrlChara = null;
			}
		}
		// The item list is shown once, at 2 seconds, hiding the grand boss telop first.
		if (m_time >= 2f && !m_is_showing_item_list)
		{
			if(m_menu != null && BattleManager.IsGrandBossBattle()) {
				m_menu.HideGrandBossTelop();
			}
			m_menu.ShowObtainItemList(SHOW_OBTAIN_ITEM_LIST_SEC);
			m_is_showing_item_list = true;
		}
		if (m_is_showing_item_list)
		{
			// Once the list has been shown, the task finishes when it is no longer displayed.
			return !m_menu.IsShowingItemListObject();
		}
		return false;
	}

	//=============================================================================
	/**
	 * 終了.
	 */
	protected override bool End()
	{
		m_btlCamera.SetMovePos(null, false);
		m_btlCamera.SetNoInterp(true);
		m_menu.CloseEnemyName();

		// Reactivates the characters returned for (false, false), restores drawing of the
		// controlled character, and zeroes the local positions of the characters returned for
		// (true, false).
		BattleChara[] _btlArr = BattleManager.GetEnableBattleCharaAll(false, false);
		for (int i = 0; i < _btlArr.Length; i++)
		{
			_btlArr[i].gameObject.SetActive(true);
		}

		// 管理キャラだけ「Chara」
		m_ctrlChara = BattleManager.GetBattleChara(BattleManager.GetCurrentCharaID());
		if (m_ctrlChara != null)
		{
			m_ctrlChara.gameChara.ChangeEnableDraw(true);
		}

		// 位置を初期化
		_btlArr = BattleManager.GetEnableBattleCharaAll(true,false);
		// Zeroes the local positions of the group staged in Begin.
		for (int i = 0; i < _btlArr.Length; i++)
		{
			_btlArr[i].transform.localPosition = new Vector3(0, 0, 0);
		}

		// Turns off depth of field and flags the post effect for update, as
		// BattleTaskDoorEvent.End also does.
		LightData _litData = LightData.GetLightData();
		if(_litData != null) {
			_litData.EnabledDOF = false;
			_litData.SetUpdateFlagPostEff();
		}

		return true;
	}
}
