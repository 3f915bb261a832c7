/*
 * Holds battle effect presentation data read from a script asset. For each battle command there
 * are up to four effects (start, invoke, bullet, hit), each with a name, rules for deriving scale,
 * rotation and position, an offset and flags. EFFECT_BTL_CMD_DATA creates a Data, stores it under
 * its id (or its state effect id when the id is 0) and remembers it in m_lastData. The START,
 * INVOKE, BULLET and HIT tags then parse an Effect from their arguments and attach it to that
 * remembered record, failing if none exists yet. GetNormalHit builds a normal-attack hit effect
 * from a base effect and the record's placement.
 */
using UnityEngine;
using System;
/* 
 * ファイル 
 * EffectBtlCmd.cs
 * 説明
 * CEffectBtlCmd.h
 */

public class GDSEffectBtlCmd : GDSBase{
	//---------------------------------------------------------------
	//
	//  列挙型
	//
	//---------------------------------------------------------------
	// 大きさの算出基準
	public enum SCALE {
		NONE,
		PLAYER,	// プレイヤーの大きさ
		TARGET,	// ターゲットの大きさ
		MIN,	// プレイヤーとターゲットの小さい方
		
		NUM,
	}
	// 回転の算出基準
	public enum ROT {
		DEFAULT,// エフェクトデフォルト
		PLAYER,	// プレイヤーの回転
		TARGET,	// ターゲットの回転
		
		NUM,
	}
	// 発生位置の算出基準
	public enum POS {
		DEFAULT,	// 位置情報を出さない
		P_GROUND,	// プレイヤーの接地面
		T_GROUND,	// ターゲットの接地面
		P_CENTER,	// プレイヤーの全長の中央
		T_CENTER,	// ターゲットの全長の中央
		P_MIN_CENTER,// プレイヤーとターゲットの小さい方の全長の中央
		T_MIN_CENTER,// プレイヤーとターゲットの大きい方の全長の中央
		
		NUM,
	}
	// 発生位置からのオフセット
	public enum OFFSET {
		NONE,		// オフセットなし
		WIDTH,		// 幅分
		WAIST,		// 腰分
		
		NUM,
	}

	//---------------------------------------------------------------
	//  HALの関数を呼び出すための情報
	//---------------------------------------------------------------
	// エフェクトの情報クラス
	public class Effect {
		public string 	effectName;			// エフェクト名 
		public SCALE	scale;				// エフェクトの大きさ
		public ROT 		rot;				// エフェクトの姿勢
		public POS 		pos; 				// エフェクトの位置 算出位置
		public OFFSET 	offset;		     	// 発生した位置からのオフセット
		public bool 	attach;				// エフェクトをアタッチするかどうか
		public bool 	all;				// 通常攻撃も含めた全攻撃タイプに含ませるかどうか
		public float 	startTime;          // 再生開始時間
	
		// エフェクト名を新しく取得する
		// この関数はエフェクト名を属性分取得できる
		public string GetEffectName( GameDataCommon.ELEMENT _element ){
			// Each '#' becomes the digit for the element's integer value: with value 2, "hit_#"
			// becomes "hit_2".
			return effectName.Replace( '#', (char)('0' + (int)_element ) );
		}
		/// <summary>
		/// Copies from this instance into _eff; the argument is the target, not the source.
		/// </summary>
		public void Copy( Effect _eff ){
			_eff.effectName = this.effectName;
			_eff.scale		= this.scale;
			_eff.rot		= this.rot;
			_eff.offset		= this.offset;
			_eff.attach		= this.attach;
			_eff.all		= this.all;
			_eff.startTime	= this.startTime;
		}

		// プレイヤーの座標として取り扱われるかどうか
		public bool IsPlayerPos( bool _isHit ){
			// Target-based positions return false; DEFAULT counts as a player position only when
			// _isHit is false.
			return this.pos == POS.P_CENTER || this.pos == POS.P_GROUND || this.pos == POS.P_MIN_CENTER || (_isHit == false && this.pos == POS.DEFAULT);
		}
	}

	// データクラス
	public class Data {
		public uint 	id;					// バトルエフェクト演出ID
		public uint 	steffId;			// バトルステート演出ID
		public Effect 	start = null;		// スタート位置
		public Effect 	invoke = null; 		// 発生エフェクト
		public Effect 	hit = null;			// ヒットエフェクト
		public Effect 	bullet = null;		// 射撃エフェクト
		public bool 	hasHit;				// 移動終わった後にアタックダメージが入い場合はtrue
		public bool 	withNormalHitEffect; // 攻撃演出を強化するための演出かどうかtrueなら攻撃演出を強化する
	}

	//---------------------------------------------------------------
	//  メンバ変数
	//---------------------------------------------------------------
	private Data m_lastData=null;
	private Collection<Data> m_dataList = new Collection<Data>();
	
	//---------------------------------------------------------------
	//  プロパティ
	//---------------------------------------------------------------
	public Collection<Data> DataList{
		get{return m_dataList;}
	}
	//---------------------------------------------------------------
	//  メンバ関数
	//---------------------------------------------------------------
	// バトルコマンドデータを検索してデータを返す.
	public Data SearchBtlCmd( uint _id )
	{
		// The key is the one EFFECT_BTL_CMD_DATA stored, which is steffId for records whose id was
		// 0.
		return m_dataList.Search((int)_id);
	}

	// ヒットエフェクトを通常用に変換する
	public static Effect GetNormalHit( Data _data, Effect _baseHit ){
		// The result is a new Effect, so the base hit passed in is left unchanged.
		Effect	eff = new Effect ();
		_baseHit.Copy (eff);

		// Placement comes from the first of hit, bullet and invoke that is set, in that order; a
		// dedicated hit effect wins over the others.
		if (_data.hit != null) {
			eff.scale = _data.hit.scale;
			eff.rot   = _data.hit.rot;
			eff.pos   = _data.hit.pos;
			eff.offset = _data.hit.offset;
		}else if( _data.bullet != null ){
			eff.scale = _data.bullet.scale;
			// With only a bullet, the bullet's scale is kept and the hit is placed at the target's
			// center.
			eff.pos   = POS.T_CENTER;
		}else if( _data.invoke != null ){
			// Invoke placement is used only when it is target-based; a player-based invoke leaves
			// the base hit's scale as it was.
			if( _data.invoke.pos == POS.T_CENTER || _data.invoke.pos == POS.T_GROUND || _data.invoke.pos == POS.T_MIN_CENTER){
				eff.scale = _data.invoke.scale;
				eff.pos = _data.invoke.pos;
			}
		}
		return eff;
	}

	//---------------------------------------------------------------
	//  static メンバ
	//---------------------------------------------------------------
	private static readonly ScriptInterpreter.Tag[] s_tag = new ScriptInterpreter.Tag[]{
		new ScriptInterpreter.Tag( "EFFECT_BTL_CMD_DATA_LIST_BEG", NO_DATA ),
		new ScriptInterpreter.Tag( "EFFECT_BTL_CMD_DATA", EFFECT_BTL_CMD_DATA ),
		new ScriptInterpreter.Tag( "EFFECT_BTL_CMD_DATA_START", EFFECT_BTL_CMD_DATA_START ),
		new ScriptInterpreter.Tag( "EFFECT_BTL_CMD_DATA_INVOKE", EFFECT_BTL_CMD_DATA_INVOKE ),
		new ScriptInterpreter.Tag( "EFFECT_BTL_CMD_DATA_BULLET", EFFECT_BTL_CMD_DATA_BULLET ),
		new ScriptInterpreter.Tag( "EFFECT_BTL_CMD_DATA_HIT", EFFECT_BTL_CMD_DATA_HIT ),
	};
	
	// 何もしない
	private static ScriptInterpreter.Result NO_DATA( object _param, ScriptArg[] _args )
	{
		return ScriptInterpreter.Result.Success;
	}
	// ビルド処理
	public override void Build( byte[] _asset_bytes )
	{
		Clear();
		ScriptInterpreter.Parse( _asset_bytes, this, s_tag );
		// Setup runs once, after every record has been added during Parse.
		m_dataList.Setup();
	}

	// バトルエフェクト演出データ命令
	private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA( object _param, ScriptArg[] _args )
	{
		// Three arguments are required; the fourth is optional and defaults to false when left
		// out.
		if( _args.Length < 3 ){			// 引数が足りない
			return ScriptInterpreter.Result.Failure;
		}
		
		// バトルエフェクト演出データ作成
		Data data 			= new Data();
		data.id 			= (uint)_args[0].IntValue;			// バトルエフェクト演出ID
		data.steffId 		= (uint)_args[1].IntValue;			// バトルステート演出ID
		data.hasHit 		= _args[2].IntValue != 0 ? true : false;					// 移動終わった後にアタックダメージを起こす場合はtrue
		// With only three arguments, withNormalHitEffect is false.
		data.withNormalHitEffect	= ( _args.Length > 3 && _args[3].IntValue != 0 ) ? true : false;					// 攻撃演出を強化するための演出かどうかtrueなら攻撃演出を強化する

		// データリストに設定
		GDSEffectBtlCmd self = (GDSEffectBtlCmd)_param;
		int cmd = (int)data.id;
		// Records are keyed by id, falling back to steffId: id 0 with steffId 7 is stored under 7.
		if( cmd == 0 ){
			cmd = (int)data.steffId;
		}
		// With both ids 0 there is no key, so the line is rejected.
		if( cmd == 0 ){
			return ScriptInterpreter.Result.Failure;
		}
		self.m_dataList.Add( cmd, data );
		self.m_lastData = data;
		return ScriptInterpreter.Result.Success;	
	}
	// バトルエフェクト演出データ　エフェクトデータ設定命令
	private static Effect EFFECT_BTL_CMD_DATA_EFFECT( object _param, ScriptArg[] _args )
	{
		if( _args.Length < 1 ){			// 引数が足りない
			return null;
		}

		Effect	effect = new Effect();
		// Arguments after the name are read in a fixed order, each only if present. Three
		// arguments set the name, scale and rotation, and every later field keeps its default
		// (DEFAULT, NONE, false or 0).
		int index = 0;
		effect.effectName = _args[index++].StringValue;
		if( _args.Length > index ){
			effect.scale = (SCALE)_args[index++].IntValue;
		}
		if( _args.Length > index ){
			effect.rot = (ROT)_args[index++].IntValue;
		}
		if( _args.Length > index ){
			effect.pos = (POS)_args[index++].IntValue;
		}
		if( _args.Length > index ){
			effect.offset = (OFFSET)_args[index++].IntValue;
		}
		if( _args.Length > index ){
			effect.attach = _args[index++].IntValue != 0 ? true: false;
		}
		if( _args.Length > index ){
			effect.all = _args[index++].IntValue != 0 ? true : false;
		}
		if( _args.Length > index ){
			// The value is divided by 30, so 45 becomes 1.5.
			effect.startTime = _args[index++].FloatValue / 30.0f;
		}
		return effect;
	}
	
	// バトルエフェクト演出データ　開始エリア
	private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_START( object _param, ScriptArg[] _args )
	{
		Effect effect = EFFECT_BTL_CMD_DATA_EFFECT( _param, _args );
		if( effect == null ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSEffectBtlCmd self = (GDSEffectBtlCmd)_param;
		if( self.m_lastData == null ){
			return ScriptInterpreter.Result.Failure;
		}
		// A start effect is always marked as applying to every attack type, whatever the script
		// gave.
		effect.all = true;
		self.m_lastData.start = effect;
		return ScriptInterpreter.Result.Success;	
	}
	
	// バトルエフェクト演出データ　発生エリア
	private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_INVOKE( object _param, ScriptArg[] _args )
	{
		Effect effect = EFFECT_BTL_CMD_DATA_EFFECT( _param, _args );
		if( effect == null ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSEffectBtlCmd self = (GDSEffectBtlCmd)_param;
		if( self.m_lastData == null ){
			return ScriptInterpreter.Result.Failure;
		}
		self.m_lastData.invoke = effect;
		return ScriptInterpreter.Result.Success;	
	}
	
	// バトルエフェクト演出データ　飛び道具エリア
	private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_BULLET( object _param, ScriptArg[] _args )
	{
		Effect effect = EFFECT_BTL_CMD_DATA_EFFECT( _param, _args );
		if( effect == null ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSEffectBtlCmd self = (GDSEffectBtlCmd)_param;
		if( self.m_lastData == null ){
			return ScriptInterpreter.Result.Failure;
		}
		// These override any position and offset given in the script.
		effect.pos = POS.P_CENTER;					// プレイヤーの中央位置
		effect.offset = OFFSET.WIDTH;					// 幅にオフセット
		self.m_lastData.bullet = effect;
		return ScriptInterpreter.Result.Success;	
	}
	
	// バトルエフェクト演出データ　ヒットエリア
	private static ScriptInterpreter.Result EFFECT_BTL_CMD_DATA_HIT( object _param, ScriptArg[] _args )
	{
		Effect effect = EFFECT_BTL_CMD_DATA_EFFECT( _param, _args );
		if( effect == null ){
			return ScriptInterpreter.Result.Failure;
		}
		GDSEffectBtlCmd self = (GDSEffectBtlCmd)_param;
		if( self.m_lastData == null ){
			return ScriptInterpreter.Result.Failure;
		}
		self.m_lastData.hit = effect;
		return ScriptInterpreter.Result.Success;	
	}
}
