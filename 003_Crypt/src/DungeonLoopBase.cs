/*
 * Base loop for dungeon menu states, holding the DungeonScript that LoopSetup provides; LoopSetup
 * must run before the other calls. DungeonLoopRank builds the rank display and hides an open
 * stamina window. On start it runs the dungeon-in sequence, and each frame it keeps the rank
 * scroll inside the conveyor's area.
 */
using UnityEngine;

//-------------------------------------------------------------------------------------------------------
//-------------------------------------------------------------------------------------------------------

// ダンジョンループ基底
public class DungeonLoopBase : MainMenuLoopBase {
	protected DungeonScript		m_main = null;


	public virtual void LoopSetup( DungeonScript _main ) {
		m_main = _main;
	}

	public virtual void OnLoopBuild( bool _is_scene_start ) {
		// Every derived loop that calls base rebuilds the background here.
		m_main.BuildBG();
	}

	public virtual void OnLoopStart( bool _is_scene_start ) {

		// ライトの設定
		m_main.SetMapLightType( LightData.LightDataType.Dungeon, false );
	}

	public virtual void OnLoopEnd() {}

	public override void OnUpdate() {
		base.OnUpdate();
	}
}


// ランク表示
public class DungeonLoopRank : DungeonLoopBase {

	public override void OnLoopBuild( bool _is_scene_start ) {
		base.OnLoopBuild( _is_scene_start );

		// ランク表示
		Common.Enumerator.RunEnumerator( m_main.RankSetup() );

		// 商店スタミナメニューが表示してたら、消す
		if( m_main.StaminaWindow != null && m_main.StaminaWindow.IsShow == true ) {
			m_main.StaminaWindow.Hide();
		}
	}

	public override void OnLoopStart( bool _is_scene_start ) {
		base.OnLoopStart( _is_scene_start );

		// ダンジョン ロビーIN演出
		m_main.StartCoroutine( m_main.DungeonIn() );
	}

	public void OnBackButtonClick( GameObject _obj ) {
		// The back button leaves the dungeon with the Escape return type.
		m_main.StartCoroutine( m_main.ToLeaveDungeon( DungeonScript.ReturnType.Escape ) );
	}
	public virtual void OnLankButtonClick( GameObject _obj ) {}

	public override void OnUpdate() {
		base.OnUpdate();

		// 位置更新
		m_main.RankConveyor.LimitVirtualArea();
		// Each frame the conveyor is clamped to its virtual area, and the result is copied to the
		// scroll node's local position.
		m_main.RankScrollNull.transform.localPosition = m_main.RankConveyor.m_PanelPosOnVirtualArea;
	}
}
