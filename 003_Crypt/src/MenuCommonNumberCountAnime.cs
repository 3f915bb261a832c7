/*
 * Animates a MenuCommonNumber from its current value to ToNumber over Dulation seconds. Each frame
 * it redraws the number icons and plays a sound when the shown value changes. A run starts from an
 * OnExecAnimation message carrying the owner and a listener. A playing flag makes later requests
 * no-ops until the run ends, and the listener then gets "OnEndNumberAnime" with this GameObject.
 */
using UnityEngine;
using System.Collections;

// MenuCommonNumberを管理し使いやすくしたクラス
public class MenuCommonNumberCountAnime : MonoBehaviour
{
	[SerializeField]
	private float m_dulation = 1f;
	public float Dulation{
		get{ return m_dulation;}
		set{ m_dulation = value;}
	}

	// 変化後の数値
	[SerializeField]
	private int m_toNumber;
	public int ToNumber{
		get{ return m_toNumber;}
		set{ m_toNumber = value;}
	}

	// SE再生数
	[SerializeField]
	private int m_seCount;
	public int SECount{
		get{ return m_seCount;}
		set{ m_seCount = value;}
	}

	// アニメ再生中かどうか
	private bool m_is_playing = false;
	public bool IsNowPlaying{
		get{ return m_is_playing;}
	}


	// アニメーション実行
	// （外部のアニメーションプレイヤーからイベント通知される前提です）
	private void OnExecAnimation(MenuCommonNumberAnimeParam prm)
	{
		if( IsNowPlaying ){
			return ;
		}
		m_is_playing = true;
		StartCoroutine(CountAnimation(prm));
	}

	// カウントアニメーション
	private IEnumerator CountAnimation(MenuCommonNumberAnimeParam _prm)
	{
		MenuCommonNumber owner = _prm.owner;
		GameObject anime_event_listener = _prm.listener;

		// With no owner the flag is cleared so later requests can still start, but the listener is
		// not notified.
		if( !owner ){ m_is_playing = false; yield break; }

		int nowNum = owner.Number;
		// One below the start value, so the first frame always counts as a change and plays the
		// sound.
		int preNum = owner.Number - 1;

		float time = 0f;
		while( time < m_dulation ){
			time += Time.deltaTime;

			// Clamped so the last frame lands exactly on ToNumber. The int cast truncates:
			// counting from 0 to 10 at a ratio of 0.55 shows 5.
			var rat = Mathf.Min(time/m_dulation, 1f);
			owner.Number = (int)Mathf.Lerp(nowNum,ToNumber,rat);

			owner.UpdateNumberIcon(true);

			// A zero SECount turns the sound off. Otherwise the value is passed to
			// SoundManager.Play as the SE argument.
			if( owner.Number != preNum && m_seCount != 0 ){
				SoundManager.Play( SND_TYP.SE, m_seCount, 1f );
			}
			preNum = owner.Number;
			yield return null;
		}
		m_is_playing = false;

		anime_event_listener.SendMessage("OnEndNumberAnime", this.gameObject, SendMessageOptions.DontRequireReceiver);

	}
}
