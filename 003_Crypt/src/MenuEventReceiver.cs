/*
 * Lets a widget raise a configured menu event. Button callbacks map to TOUCH, CLICK or DRAG. The
 * first inspector EventInfo whose widget type matches supplies action objects and parameters,
 * which are sent to MenuEventManager.ExecEvent. EventParam stores one typed value, chosen by
 * m_type, so it can be edited in the inspector and read back as an object, and runtime setters
 * change the first matching entry.
 */
using UnityEngine;
using System;

public class MenuEventReceiver : MonoBehaviour
{
	/// <summary>
	/// Entries are searched in order, and every method below uses only the first entry with a given
	/// event type; later duplicates are never reached.
	/// </summary>
	[SerializeField]
	private EventInfo[] m_info_ary = null;
	//--------------------------------------------------------------------------
	//
	//  公開メンバ関数
	//
	//--------------------------------------------------------------------------
	//--------------------------------------------------------------------------
	/**
	 * イベント送信
	 * @param	_obj		イベント送信者
	 * @param	_event_type	イベントタイプ
	 */
	//--------------------------------------------------------------------------
	public void ExecEvent( GameObject _obj, MenuEventManager.EventType _event_type )
	{
		foreach( var info in m_info_ary )
		{
			if( info.EventType == _event_type )
			{
				MenuEventManager.ExecEvent
				(
					info.EventType,
					_obj,
					info.ActionObject,
					info.SystemParamAry,
					info.UserParamAry
				);
				break;
			}
		}
	}
	//--------------------------------------------------------------------------
	/**
	 * 外部送信用
	 */
	//--------------------------------------------------------------------------
	public void OnButtonClick( GameObject _obj )
	{
		ExecEvent( _obj, MenuEventManager.EventType.CLICK );
	}

	public void OnButtonPress( MenuCommonButton.PressInfo _info )
	{
		if( _info == null ){ return; }
		// Only the press, not the release, raises TOUCH.
		if( !_info.m_is_pressed ){ return; }
		ExecEvent( _info.m_game_object, MenuEventManager.EventType.TOUCH );
	}

	public void OnButtonDrag( MenuCommonButton.DragInfo _info )
	{
		if( _info == null ){ return; }
		ExecEvent( _info.m_game_object, MenuEventManager.EventType.DRAG );
	}
	//--------------------------------------------------------------------------
	//
	//  プロパティ
	//
	//--------------------------------------------------------------------------
	//--------------------------------------------------------------------------
	/**
	 * パラメータ設定
	 */
	//--------------------------------------------------------------------------
	//!< アクションオブジェクト追加
	public bool AddActionObject( MenuEventManager.EventType _event_type, GameObject _obj )
	{
		foreach( var info in m_info_ary )
		{
			if( info.EventType == _event_type )
			{
				if( info.m_action_object == null )
				{
					// Grows the array by one per call, copying the old entries; e.g. 2 objects
					// become 3, with _obj at index 2.
					info.m_action_object = new GameObject[1]{ _obj };
				}else
				{
					int old_size = info.m_action_object.Length;
					var  buf = new GameObject[ old_size + 1 ];
					Array.Copy( info.m_action_object, buf, old_size );
					buf[ old_size ] = _obj;
					info.m_action_object = buf;
				}
				return true;
			}
		}
		return false;
	}
	//--------------------------------------------------------------------------
	/**
	 * システム引数設定
	 */
	//--------------------------------------------------------------------------
	public bool SetSystemParam( MenuEventManager.EventType _event_type, int _idx, object _param )
	{
		foreach( var info in m_info_ary )
		{
			if( info.EventType == _event_type )
			{
				// Only the first matching entry is checked; an index past its end returns false
				// instead of trying later entries.
				if( info.m_system_param.Length > _idx )
				{
					// Writing through Param also switches m_type to match the new value.
					info.m_system_param[ _idx ].Param = _param;
					return true;
				}
				break;
			}
		}
		return false;
	}
	//--------------------------------------------------------------------------
	/**
	 * ユーザー引数設定
	 */
	//--------------------------------------------------------------------------
	public bool SetUserParam( MenuEventManager.EventType _event_type, int _idx, object _param )
	{
		foreach( var info in m_info_ary )
		{
			if( info.EventType == _event_type )
			{
				if( info.m_user_param.Length > _idx )
				{
					// Same rules as SetSystemParam, applied to the user parameter list.
					info.m_user_param[ _idx ].Param = _param;
					return true;
				}
				break;
			}
		}
		return false;
	}
	//--------------------------------------------------------------------------
	//
	//  クラス
	//
	//--------------------------------------------------------------------------
	//--------------------------------------------------------------------------
	/**
	 * イベント情報構造体
	 */
	//--------------------------------------------------------------------------
	[Serializable]
	private class EventInfo
	{
		/// <summary>
		/// Stored as EventType_Widget so the inspector offers only input events; the EventType
		/// property casts through the shared int values.
		/// </summary>
		public MenuEventManager.EventType_Widget m_event_type;	//!< 起動発生イベント
		public GameObject[] m_action_object;			//!< アクションターゲットゲームオブジェクト
		public EventParam[]	m_system_param;				//!< システムパラメータリスト
		public EventParam[]	m_user_param;				//!< ユーザーパラメータリスト

		public MenuEventManager.EventType EventType {
			get { return (MenuEventManager.EventType)m_event_type; }
			set { m_event_type = (MenuEventManager.EventType_Widget)value; }
		}

		public GameObject[] ActionObject {
			get { return m_action_object; }
		}

		public object[] SystemParamAry {
			// Each read builds a fresh array, so replacing entries in it leaves the serialized
			// EventParam values untouched.
			get { return GetParamAry( ref m_system_param ); }
		}

		public object[] UserParamAry {
			get { return GetParamAry( ref m_user_param ); }
		}
		
		private object[] GetParamAry( ref EventParam[] _prm )
		{
			int size = (_prm != null) ? _prm.Length : 0;
			// Null or empty gives null, which the manager treats as no parameters.
			if( _prm == null || size == 0 ){ return null; }		// 指定なし
			var param = new object[ size ];
			for( int i = 0 ; i < size ; i++ )
			{
				param[i] = _prm[i].Param;
			}
			return param;
		}
	}
	//--------------------------------------------------------------------------
	/**
	 * パラメータ保存
	 */
	//--------------------------------------------------------------------------
	[Serializable]
	public class EventParam
	{
		//! パラメータタイプ
		public enum ParamType : int
		{
			NONE		=0,
			EVENT_TYPE,		//!< イベントタイプ
			MANAGER,		//!< メニューマネージャー
			BOOL,			//!< ブール値
			INT,			//!< 整数値
			FLOAT,			//!< 浮動小数点数
			STRING,			//!< 文字列
			OBJECT,			//!< オブジェクト
		}

		public ParamType		m_type;
		public MenuEventManager.EventType_Inspector	m_evt;
		public MenuManagerBase	m_mng;
		public bool				m_bool;
		public int				m_int;
		public float			m_flt;
		public string			m_str;
		public UnityEngine.Object		m_obj;

		/// <summary>
		/// m_type picks which field is read; NONE or any unlisted value gives null.
		/// </summary>
		public object Param {
			get {
				switch( m_type )
				{
				case ParamType.EVENT_TYPE:	return m_evt;
				case ParamType.MANAGER:		return m_mng;
				case ParamType.BOOL:		return m_bool;
				case ParamType.INT:			return m_int;
				case ParamType.FLOAT:		return m_flt;
				case ParamType.STRING:		return m_str;
				case ParamType.OBJECT:		return m_obj;
				default:					return null;
				}
			}
			set {
				var mng = value as MenuManagerBase;
				// A manager is checked by cast first, since its runtime type name is that of its
				// own subclass and would miss the name switch.
				if( mng != null ){ m_type = ParamType.MANAGER; m_mng = (MenuManagerBase)value; return; }
				// Matching is on the simple type name. A MenuEventManager.EventType is stored as
				// EventType_Inspector via its int value, and any unlisted type leaves m_type and
				// all fields unchanged.
				switch(value.GetType().Name)// インスペクタ標準ではbyte, short,char,double,longは使わない
				{
				case "EventType":		 m_type = ParamType.EVENT_TYPE; m_evt = (MenuEventManager.EventType_Inspector)(int)value; break;
				case "Boolean":			 m_type = ParamType.BOOL;	m_bool = (bool)value; break;
				case "Int32":			 m_type = ParamType.INT;	m_int  = (int)value; break;
				case "Single":			 m_type = ParamType.FLOAT; 	m_flt  = (float)value; break;
				case "String":			 m_type = ParamType.STRING; m_str  = (string)value; break;
				case "Object":
				case "GameObject":		 m_type = ParamType.OBJECT; m_obj  = (UnityEngine.Object)value; break;
				}

			}
		}
	}
}
