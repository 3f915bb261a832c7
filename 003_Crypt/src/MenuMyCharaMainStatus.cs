/*
 * Drives the main character status panel: a portrait captured from the character, plus name, job
 * and level, fame gauge, gender, achievement title, guild, four point bars and six combat values.
 * UpdateParametor either uses a given capture context or builds a hidden model from the
 * character's appearance and equipment, capturing it once loading finishes, and IsLoading reports
 * when that work is pending. Special titles go through a coroutine that Update steps via
 * m_coroutiner and that waits for the effect Start requests. OnDestroy frees the built model and
 * the capture context this panel owns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;




public class MenuMyCharaMainStatus : MonoBehaviour
{
	private const string RES_EFF_SPECIAL_TITLE = "eo000300";
	
	public enum PointType
	{
		Hp	= 0,
		Mp	= 1,
		Cp	= 2,
		Gp	= 3,
		
		Num	= 4,
	}
	
	public enum BaseType
	{
		Atk	= 0,
		Def	= 1,
		Cre	= 2,
		Mag	= 3,
		Act	= 4,
		Gat	= 5,
		
		Num	= 6,
	}
	
	//Icon
	[SerializeField]
	private GameObject			m_FaceIcon = null;
	[SerializeField]
	private UILabelGradation	m_LabelCharaName = null;
	[SerializeField]
	private UISprite			m_SpriteJobIcon = null;
	[SerializeField]
	private UILabelGradation	m_LabelJobName = null;
	[SerializeField]
	private UILabelGradation	m_LabelJobLevel = null;
	[SerializeField]
	private UISprite			m_SpriteIconSex = null;
	[SerializeField]
	private UISprite			m_SpriteTitleIcon = null;
	[SerializeField]
	private UISprite			m_SpriteSpecialTitleIcon = null;
	[SerializeField]
	private UILabelGradation	m_LabelTitleName = null;
	[SerializeField]
	private GameObject			m_TitleParent = null;
	[SerializeField]
	private UISprite			m_SpriteBelongIcon = null;
	[SerializeField]
	private UILabelGradation	m_SpriteBelongName = null;
	
	//Button
	[SerializeField]
	private MenuCommonButton	m_ButtonView = null;
	
	//Status
	[SerializeField]
	private MenuMyCharaUtility.PointStatus[]	m_PointStatusList; //Point
	[SerializeField]
	private MenuMyCharaUtility.SimpleStatus[]	m_BaseStatusList; //Radar
	[SerializeField]
	private MenuMyCharaUtility.LevelGageStatus	m_FameStatus; //Fame
	
	//Group
	[SerializeField]
	private GameObject			m_StatusTop;
	[SerializeField]
	private GameObject			m_StatusNotParty;
	[SerializeField]
	private GameObject			m_FaceBG;
	[SerializeField]
	private GameObject			m_MainWin;
	[SerializeField]
	private UITexture			m_SpriteProfileBg;
	
	//内部変数
	private EditChara		m_edit_chara;
	/// <summary>
	/// Set only when this panel captures its own model; it is destroyed before each recapture and
	/// in OnDestroy.
	/// </summary>
	private EasyCapCtx		m_ctx;
	private UITexture m_capture = null;
	/// <summary>
	/// Created once by SetupSpecialTitle, then only shown or hidden.
	/// </summary>
	private GameObject m_special_effect = null;
	
	//特別称号用色
	readonly Color32 NORMAL_TITLE_COLOR = new Color32(56, 34, 16, 255);
	readonly Color32 SPECIAL_TITLE_COLOR = new Color32(0, 54, 255, 255);
	
	//コルーチン
	Coroutiner m_coroutiner = new Coroutiner();
	
	//プロパティ
	public System.Action OnCharaView
	{
		get;
		set;
	}
	
	//称号名かえるかフラグ
	private bool m_change_title_flag = true;
	
	//称号名かえるかフラグ
	public bool ChangeTitleFlag
	{
		get { return m_change_title_flag; }
		set{ m_change_title_flag = value; }
	}
	
	
	void Awake()
	{
		foreach( MenuMyCharaUtility.PointStatus pt_stat in m_PointStatusList )
		{
			pt_stat.Setup();
		}
		
		foreach( MenuMyCharaUtility.SimpleStatus simp_stat in m_BaseStatusList )
		{
			simp_stat.Setup();
		}
		
		m_FameStatus.Setup();
	}
	
	
	void Start()
	{
		//特別肩書エフェクトロード
		EffectManager.LoadResourceRequest( RES_EFF_SPECIAL_TITLE, EffectManager.GROUP_ID.NONE, null );
	}
	
	
	void OnEnable()
	{
	}
	
	
	void OnDestroy()
	{
		if( m_edit_chara != null )
		{
			Destroy( m_edit_chara.gameObject );
			m_edit_chara = null;
		}
		
		if( m_ctx != null )
		{
			m_ctx.Destroy();
			m_ctx = null;
		}
	}
	
	
	private void OnCharaViewClick( GameObject _obj )
	{
		if( OnCharaView != null )
		{
			OnCharaView();
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		//コルーチン更新
		m_coroutiner.MoveNext();
	}
	
	
	public void UpdateParametor( GDDCharaStatus _chara_status, EasyCapCtx _cap_ctx = null, bool _is_show_lv_sync = false )
	{
		GDSCharaParam.CharaParam job_status = GameDataManager.CharaParam.SearchCharaParam( _chara_status.CurJobID );
		
		//キャプチャ画像の配置設定
		System.Action<UITexture> on_create_cap_tex = ( UITexture _tex ) =>
		{
			if( _tex == null )
			{
				return;
			}
			
			// Offsets the texture 47 units right and down with a 94 by 94 scale, so the offset is
			// half the portrait size.
			_tex.transform.localPosition = new Vector3( 47f, -47f, 0f );
			_tex.transform.localScale = new Vector3( 94f, 94f, 1f );
			_tex.MarkAsChangedLite();
		};
		
		// Destroys the previous portrait texture first, so repeated updates do not stack portraits
		// under m_FaceIcon.
		if( m_capture != null )
		{
			Destroy( m_capture.gameObject );
			m_capture = null;
		}

		if( _cap_ctx != null )
		{
			//キャプチャクラスの場合キャプチャから作成
			UnityEngine.MonoBehaviour.print( "CreateCapTex" );
			m_capture = CharaManager.CreateCapTex(
				"Capture",
				_cap_ctx,
				m_FaceIcon,
				true,
				on_create_cap_tex
			);
			// The texture takes the face icon's layer so it falls under the same layer-based
			// camera culling as the portrait slot.
			m_capture.gameObject.layer = m_FaceIcon.layer;
		}
		else
		{
			//キャラ作成の場合かたち作る
			
			if( m_edit_chara != null )
			{
				GameObject.Destroy( m_edit_chara.gameObject );
			}
			
			//装備品画像だけ先に作る(エフェクトを重ねない為)
			uint[] _equip_item = new uint[ GDDCharaStatus.EQUIUP_PARTS_NUM ];
			// Empty slots keep item id 0 in the array passed to the model builder.
			for( int i = 0; i < GDDCharaStatus.EQUIUP_PARTS_NUM; ++i )
			{
				if( _chara_status.EquipSlot[ i ] != null )
				{
					_equip_item[i] = _chara_status.EquipSlot[ i ].item_id;
				}
			}

			CharaMakeParam _chara_make = new CharaMakeParam()
			{
				make_data	= _chara_status.CharaMake,
				equip_slot	= _equip_item,
				is_helm_hide = _chara_status.IsHelmHide,
				job			= _chara_status.CurJobID,
			};
			
			//読み込み完了後にキャプチャを作成
			m_edit_chara = CharaMakeUtility.CreateChara( "DummyChara",_chara_make, () =>
			{
				// Runs when the model finishes loading: the old context is destroyed, draw state
				// and mesh masks are refreshed, then the model is captured and turned into the
				// portrait. Until then m_capture is null, which IsLoading reports as loading.
				if( m_ctx != null )
				{
					m_ctx.Destroy();
				}
				
				m_edit_chara.ResetDrawWaitLoading();
				m_edit_chara.UpdateMeshMask();
				m_ctx = CharaManager.CaptureChara( m_edit_chara.gameObject, true, true );
				m_capture = CharaManager.CreateCapTex( "Capture", m_ctx, m_FaceIcon, true, on_create_cap_tex );
				m_capture.gameObject.layer = m_FaceIcon.layer;
			}, CharaMakeUtility.LoadMode.CharaMake );
			
			if( m_edit_chara != null )
			{
				//今のままだとマテリアルが映っちゃうので非表示にしておく
				m_edit_chara.gameObject.SetActive( false );
			}
			
		}
		
		//名前を設定
		m_LabelCharaName.text = _chara_status.Name;
		
		//ジョブ名を設定
		m_SpriteJobIcon.spriteName = MenuUtil.GetJobSpriteName( _chara_status.CurJobID );
		
		//職業設定
		m_LabelJobName.text = ( job_status != null ? job_status.job_name : string.Empty );
		
		//Lv設定
		m_LabelJobLevel.text = _chara_status.CurJobLv.ToString();
		// With sync display on and the character in sync state against the player's highest job
		// level, the level turns blue and shows that level plus 5. For example, a highest level of
		// 60 shows 65.
		if( _is_show_lv_sync && _chara_status.IsLvSyncStatus( PlayDataManager.PlayerData.PlayerStatus.HighestJobLv ) )
		{
			m_LabelJobLevel.color = new Color32( 94, 196, 255, 255 );
			m_LabelJobLevel.effectColor = new Color32( 0, 54, 255, 255 );
			m_LabelJobLevel.text = ( PlayDataManager.PlayerData.PlayerStatus.HighestJobLv + 5 ).ToString();
		}
		
		//名声設定
		m_FameStatus.SetStatus( _chara_status.FameLv, _chara_status.GetFameNowExp(),  _chara_status.GetFameNextExp() );
		
		//性別設定
		m_SpriteIconSex.spriteName = ApiMenuUtil.GetGenderSpriteName( _chara_status.CharaMake.GetGender() );
		
		// Setting ChangeTitleFlag to false skips the title refresh for one update only, because
		// the flag is set back to true below.
		if( ChangeTitleFlag != false )
		{
			//称号設定
			uint[] title_array = _chara_status.GetTitleID();
			
			GDSAchieveTitleConfig achieveTitleConfig = GameDataManager.AchieveTitleConfig;
			if( achieveTitleConfig != null )
			{
				GDSAchieveTitleConfig.AchieveTitleInfo[] titleArray = achieveTitleConfig.GetData( _chara_status.GetTitleID() );
				if( titleArray != null )
				{
					//特別設定かチェック
					bool is_special_title = false;
					// Reads the first three title entries, so titleArray needs at least three
					// elements. If any of them is special, the whole title is shown as special.
					for( int i = 0; i < 3; i ++ )
					{
						if( titleArray[i] != null && titleArray[i].IsSpecial == true )
						{
							is_special_title = true;
						}
					}
					
					SetTitleName( achieveTitleConfig.GetText( _chara_status.GetTitleID() ), is_special_title );
				}
			}
		}
		ChangeTitleFlag = true;
		
		//所属情報設定
		GDSGuildConfig.GuildInfo guildInfo = GameDataManager.GuildConfig.SearchGuild( _chara_status.CurGuildID );
		// Unknown guild ids fall back to the NONE guild entry, whose icon is made fully
		// transparent below.
		if( guildInfo == null )
		{
			guildInfo = GameDataManager.GuildConfig.SearchGuild( GameDataCommon.GUILD.NONE );
		}

		m_SpriteBelongName.text = guildInfo.GetName();
		
		if( guildInfo.GetID() != GameDataCommon.GUILD.NONE )
		{
			m_SpriteBelongIcon.alpha = 1f;
			//アイコン
			m_SpriteBelongIcon.spriteName = MenuUtil.GetGuildSpriteName( guildInfo );
		}
		else
		{
			m_SpriteBelongIcon.alpha = 0f;
		}
		
		//パラメータ設定
		uint max_hp = _chara_status.GetMaxHp( _is_show_lv_sync );
		uint max_mp = _chara_status.GetMaxMp( _is_show_lv_sync );
		// Current HP and MP are capped at their maximum, so 120 of 100 shows 100/100. CP and GP
		// show their maximum as both values.
		uint[][] point_status = new uint[][]
		{
			new uint[] { _chara_status.NowHp > max_hp ? max_hp : _chara_status.NowHp, max_hp },
			new uint[] { _chara_status.NowMp > max_mp ? max_mp : _chara_status.NowMp, max_mp },
			new uint[] { _chara_status.MaxCp, _chara_status.MaxCp },
			new uint[] { _chara_status.MaxGp, _chara_status.MaxGp }
		};
		for( int i = 0; i < (int)PointType.Num; ++i )
		{
			m_PointStatusList[ i ].SetStatus( point_status[i][0], point_status[i][1] );
		}
		
		//パラメータ設定
		//通常とシンクロレベルで算出方法がわかれているのでここで分ける
		uint[] actual_status = new uint[]
		{
			_chara_status.CalcBtlRsltAtk(false, _is_show_lv_sync),
			_chara_status.CalcBtlRsltDef(false, _is_show_lv_sync),
			_chara_status.GetCre(true),
			_chara_status.CalcBtlRsltMag(false, _is_show_lv_sync),
			_chara_status.CalcBtlRsltAgi(false, _is_show_lv_sync),
			_chara_status.GetGat(true)
		};
		for( int i = 0; i < (int)BaseType.Num; ++i )
		{
			// Attack, defense, magic and agility come from the battle result calculations with the
			// sync flag, while creation and gathering use plain getters. The order follows
			// BaseType.
			m_BaseStatusList[ i ].SetStatus( actual_status[i] );
		}
		
		//非表示して良いもの設定

		//無所属対策でこっちも非表示
		m_SpriteBelongName.gameObject.SetActive( false );
		m_SpriteBelongIcon.gameObject.SetActive( false );
		
	}
	
	
	/// <summary>
	/// Swaps between the status view and the not-in-party view. The face, its background and the
	/// profile background follow the status view.
	/// </summary>
	public void SetMenuHide( bool _is_hide )
	{
		m_StatusTop.SetActive( !_is_hide );
		m_StatusNotParty.SetActive( _is_hide );
		m_FaceBG.SetActive( !_is_hide );
		m_FaceIcon.SetActive( !_is_hide );
		m_SpriteProfileBg.gameObject.SetActive( !_is_hide );
	}
	
	
	public void SetMenuWinHide( bool _is_hide )
	{
		m_MainWin.SetActive( !_is_hide );
	}
	
	
	public void SetViewEnable( bool _is_enable )
	{
		m_ButtonView.gameObject.SetActive( _is_enable );
	}
	
	
	public void SetTitleName( string _name, bool _is_special )
	{
		// A null or empty name leaves the current title text, colors and icons untouched.
		if( string.IsNullOrEmpty( _name ) )
		{
			return;
		}

		if( !_is_special )
		{
			m_LabelTitleName.text = _name;
			m_LabelTitleName.TopColor = NORMAL_TITLE_COLOR;
			m_LabelTitleName.BottomColor = NORMAL_TITLE_COLOR;
			m_SpriteTitleIcon.gameObject.SetActive( true );
			m_SpriteSpecialTitleIcon.gameObject.SetActive( false );
			// The special effect exists only after a special title has been shown; a normal title
			// hides it.
			if( m_special_effect != null )
			{
				m_special_effect.SetActive( false );
			}
		}
		else
		{
			// Because the special path runs as a coroutine on m_coroutiner, the label may change
			// some frames later, once the effect resource has loaded.
			m_coroutiner.Start( SetupSpecialTitle( _name ) );

		}
	}
	
	
	public bool IsLoading
	{
		// 読み込み中
		get
		{
			//EdtchaStateは内部クラスなので使えない
			//直接確認
			// A model built here is loading until its capture replaces the portrait.
			if( m_edit_chara != null && m_capture == null )
			{
				return true;
			}
			if( m_ctx != null )
			{
				// True while a capture exists and has not become Usable; false when there is no
				// capture context and no model is being built.
				return !( m_ctx.status == EasyCapture.Status.Usable );
			}
			
			return false;
		}
	}
	
	
	/// <summary>
	/// Runs under m_coroutiner, one step per Update. On the first call it waits frame by frame for
	/// the effect requested in Start, spawns it under m_TitleParent with a zeroed local transform,
	/// and copies the parent's layer to every child. Later calls just reactivate it. Then the label
	/// gets the special color and icon.
	/// </summary>
	IEnumerator SetupSpecialTitle( string _name )
	{
		if( m_special_effect == null )
		{
			//エフェクトがロード終わってなかったら終わるまで待つ
			while( EffectManager.IsLoadedResource( RES_EFF_SPECIAL_TITLE ) == false )
			{
				yield return null;
			}
			
			//特別エフェクトはここで作る
			GameObject effect = EffectManager.CreateGameObject( RES_EFF_SPECIAL_TITLE,
														    default(Vector3),
														    default(Quaternion),
														    default(Vector3) );

			// If creation fails, m_special_effect stays null, so the next special title tries
			// again; the label is still updated.
			if( effect != null )
			{
				int layer = m_TitleParent.layer;
				
				//インするぞ
				effect.transform.parent = m_TitleParent.transform;
				effect.transform.localPosition = Vector3.zero;
				effect.transform.localScale = Vector3.one;
				effect.transform.localEulerAngles = Vector3.zero;

				//エフェクトの子もインする
				Transform[] childs = m_TitleParent.GetComponentsInChildren<Transform>();
				foreach( Transform child in childs )
				{
					child.gameObject.layer = layer;
				}

				m_special_effect = effect;
			}
		}
		else
		{
			//作成済みのエフェクトを表示
			m_special_effect.SetActive( true );
		}
		
		m_LabelTitleName.text = _name;
		m_LabelTitleName.TopColor = SPECIAL_TITLE_COLOR;
		m_LabelTitleName.BottomColor = SPECIAL_TITLE_COLOR;
		m_SpriteTitleIcon.gameObject.SetActive( false );
		m_SpriteSpecialTitleIcon.gameObject.SetActive( true );

		yield break;
	}
}
