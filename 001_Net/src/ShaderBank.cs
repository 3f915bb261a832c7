/*
 * A singleton Unity component that, on Awake, flattens its six inspector-assigned shader arrays
 * into one static table holding each shader with the CRC.CRC32 of its name, then warms up all
 * shaders. Find looks in that table first and falls back to Shader.Find, logging a warning on a
 * miss unless _log_off is set. Because the table is static, Find can be called from anywhere;
 * before the first instance has woken, it simply uses Shader.Find. Later instances destroy only
 * their own component and leave the table as it is.
 */
using UnityEngine;

public class ShaderBank : MonoBehaviour
{
	////////////////////////////////////
	// Shaderのデータ.
	////////////////////////////////////
	private class ShaderData
	{
		public int			load_hdl;			//!< ロードハンドル.
		public Shader		shader;				//!< シェーダー実態.
		/// <summary>
		/// shader_crc stays 0 for empty slots. Find checks shader for null first, so such a slot
		/// never matches.
		/// </summary>
		public uint			shader_crc;			//!< シェーダ名のCRC.

		//! コンストラクター.
		public ShaderData()
		{
			this.load_hdl = -1;
			this.shader = null;
			this.shader_crc = 0;
		}
	};

	private static ShaderData[]		m_shader_data_list;		//!< 各シェーダーのデータ.

	/** 各シェーダー群.
	 */
	public Shader[] m_shader_list;
	public Shader[] m_chara_shader_list;
	public Shader[] m_common_shader_list;
	public Shader[] m_effect_shader_list;
	public Shader[] m_map_shader_list;
	public Shader[] m_post_effect_shader_list;



	/**
	 * @brief	インスタンス.
	 */
	private static ShaderBank	m_inst = null;



	////////////////////////////////////

	/**
	 * @brief シェーダを検索する.
	 */
	public static Shader Find(string _shader_name, bool _log_off = false)
	{
		// ロード済みのシェーダーか確認する.
		if(m_shader_data_list != null)
		{
			// Shaders are matched by hash in table order. The first slot whose CRC matches the
			// name's CRC is returned without calling Shader.Find.
			uint	shader_uint	= CRC.CRC32(_shader_name);
			foreach(ShaderData shader_data in m_shader_data_list)
			{
				if((shader_data.shader != null) && (shader_uint == shader_data.shader_crc))
				{
					// 見つかった!!!
					return shader_data.shader;
				}
			}
		}
		// 未ロードの場合はロード.
		Shader shader	= Shader.Find(_shader_name);
		if(shader == null)
		{
			if(!_log_off)
			{
				Debug.LogWarning("!!! [ShaderBank] Failed shader is not found!!! -> " + _shader_name);
			}
		}
		return shader;
	}

	//! マテリアルのシェーダーコピー.
	public static void MaterialShaderCopy(ref Material _dst, Material _src)
	{
		// Only the shader and these seven float properties are copied; every other property of
		// _dst keeps its value.
		_dst.shader		= _src.shader;
		_dst.SetFloat("_HalfAddLum",		_src.GetFloat("_HalfAddLum"));
		_dst.SetFloat("_BlendOp",			_src.GetFloat("_BlendOp"));
		_dst.SetFloat("_SrcFactor",			_src.GetFloat("_SrcFactor"));
		_dst.SetFloat("_DstFactor",			_src.GetFloat("_DstFactor"));
		_dst.SetFloat("_ZWrite",			_src.GetFloat("_ZWrite"));
		_dst.SetFloat("_ZTest",				_src.GetFloat("_ZTest"));
		_dst.SetFloat("_Cull",				_src.GetFloat("_Cull"));
	}

	//! 初期化.
	void Awake()
	{
		if(m_inst != null){
			if(m_inst != this){
				// Destroy(this) removes only the component, not its GameObject, so the first
				// instance and its table remain in use.
				Destroy(this);
				return;
			}
		}
		else {
			m_inst	= this;
			DontDestroyOnLoad(this.gameObject);
			__SetupCommonShader();
		}
	}


	//! 共通シェーダーのセットアップ.
	private void __SetupCommonShader()
	{
		// シェーダー数を取得.
		int shader_num	= GetShaderNum();

		// With no shaders assigned, the static table stays null and every Find goes to
		// Shader.Find. Warmup still runs either way.
		if(shader_num > 0){
			m_shader_data_list	= new ShaderData[shader_num];
			for(int ii = 0 ; ii < shader_num ; ++ii){
				m_shader_data_list[ii]	= new ShaderData();
				// 各シェーダーを取得.
				Shader shader			= GetShaderData(ii);
				// A null array entry leaves an empty ShaderData in its slot, so indices still line
				// up with GetShaderData.
				if( shader )
				{
					m_shader_data_list[ii].shader		= shader;
					m_shader_data_list[ii].shader_crc	= CRC.CRC32(shader.name);
				}
			}
		}

		Shader.WarmupAllShaders();

	}
	//! シェーダー合計数を取得.
	public int GetShaderNum()
	{
		// This walks the same arrays in the same order as GetShaderData, so each index from 0 to
		// the total minus one maps to exactly one slot.
		int shader_num	= 0;
		if(m_shader_list != null){
			shader_num	+= m_shader_list.Length;
		}
		if(m_chara_shader_list != null){
			shader_num	+= m_chara_shader_list.Length;
		}
		if(m_common_shader_list != null){
			shader_num	+= m_common_shader_list.Length;
		}
		if(m_effect_shader_list != null){
			shader_num	+= m_effect_shader_list.Length;
		}
		if(m_map_shader_list != null){
			shader_num	+= m_map_shader_list.Length;
		}
		if(m_post_effect_shader_list != null){
			shader_num	+= m_post_effect_shader_list.Length;
		}
		return shader_num;
	}

	//! シェーダーを取得.
	public Shader GetShaderData(int _idx)
	{
		// With 3 shaders in m_shader_list, a null chara list and 2 common shaders, index 4 skips
		// the first array, raising the base to 3. It then skips the null list and lands on
		// m_common_shader_list[1]. Any index past the total returns null.
		int shader_num	= 0;
		if(m_shader_list != null){
			if((shader_num <= _idx) && (_idx < shader_num + m_shader_list.Length)){
				return m_shader_list[_idx - shader_num];
			}
			shader_num	+= m_shader_list.Length;
		}
		if(m_chara_shader_list != null){
			if((shader_num <= _idx) && (_idx < shader_num + m_chara_shader_list.Length)){
				return m_chara_shader_list[_idx - shader_num];
			}
			shader_num	+= m_chara_shader_list.Length;
		}
		if(m_common_shader_list != null){
			if((shader_num <= _idx) && (_idx < shader_num + m_common_shader_list.Length)){
				return m_common_shader_list[_idx - shader_num];
			}
			shader_num	+= m_common_shader_list.Length;
		}
		if(m_effect_shader_list != null){
			if((shader_num <= _idx) && (_idx < shader_num + m_effect_shader_list.Length)){
				return m_effect_shader_list[_idx - shader_num];
			}
			shader_num	+= m_effect_shader_list.Length;
		}
		if(m_map_shader_list != null){
			if((shader_num <= _idx) && (_idx < shader_num + m_map_shader_list.Length)){
				return m_map_shader_list[_idx - shader_num];
			}
			shader_num	+= m_map_shader_list.Length;
		}
		if(m_post_effect_shader_list != null){
			if((shader_num <= _idx) && (_idx < shader_num + m_post_effect_shader_list.Length)){
				return m_post_effect_shader_list[_idx - shader_num];
			}
			shader_num	+= m_post_effect_shader_list.Length;
		}
		return null;
	}
}
