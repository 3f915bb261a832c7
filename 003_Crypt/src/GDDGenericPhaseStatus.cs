/*
 * Maps uint keys to byte phases held in Crypt.cbyte wrappers. A key must be registered with
 * AddPhaseKey before UpdatePhase will change it, and GetPhase returns 0 for unknown keys. Save and
 * Load write the count and each key-phase pair under the [GenericPhase] tag.
 */
using System;
using System.Collections.Generic;

public class GDDGenericPhaseStatus
{
	Dictionary<uint, Crypt.cbyte>	m_generic_phase = new Dictionary<uint, Crypt.cbyte>();

	public void		UpdatePhase(uint _key, byte _phase_no)
	{
		if(IsContainKey(_key) == false){
			return;
		}

		m_generic_phase[_key] = new Crypt.cbyte( _phase_no );
	}

	/// <summary>
	/// An existing key keeps its phase; use UpdatePhase to change it.
	/// </summary>
	public void		AddPhaseKey(uint _key, byte _phase_no=1)
	{
		// すでに登録済み
		if( IsContainKey(_key) ){
			return;
		}

		// 未登録キーなので、登録する
		m_generic_phase.Add( _key, new Crypt.cbyte(_phase_no) );
	}

	public byte		GetPhase(uint _key)
	{
		if(IsContainKey(_key) == false){
			return 0;
		};

		return m_generic_phase[ _key ].Value;
	}

	public bool		IsContainKey(uint _key)
	{
		return m_generic_phase.ContainsKey( _key );
	}

	public void		Save()
	{
		SaveData.PushBaseTag( "[GenericPhase]" );

		SaveData.SaveValueInt( "[Num]", m_generic_phase.Count );
		if( m_generic_phase.Count > 0 ){
			int no = 0;
			foreach(KeyValuePair<uint, Crypt.cbyte> info in m_generic_phase){
				SaveData.SaveValueUInt( "["+no+"][Key]", info.Key );
				SaveData.SaveValueByte( "["+no+"][Phase]", info.Value.Value );
				no += 1;
			}
		}

		SaveData.PopBaseTag();
	}

	public void	Load(string _version)
	{
		// Cleared first so the loaded entries replace the old ones; a key that appears twice in
		// the save makes Dictionary.Add throw.
		m_generic_phase.Clear();

		SaveData.PushBaseTag( "[GenericPhase]" );

		int num = SaveData.LoadValueInt( "[Num]" );
		for(int i = 0;i < num;i++){
			uint key = SaveData.LoadValueUInt( "["+i+"][Key]" );
			byte phase = SaveData.LoadValueByte( "["+i+"][Phase]" );
			m_generic_phase.Add( key, new Crypt.cbyte( phase ) );
		}

		SaveData.PopBaseTag();
	}
}
