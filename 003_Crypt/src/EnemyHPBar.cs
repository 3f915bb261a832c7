/*
 * Lays out an enemy's HP bar (name label, HP gauges and status icons) and routes a bit-flag value
 * to the icon widgets that show it. SetEnemyNameLv sizes the name label and records its width,
 * which Width compares with the fixed bar width. SetBossBar re-lays the gauges for a boss and
 * creates an icon table, plus a hidden big-icon object for a grand boss. SetSteffFlg uses the
 * table only once SetBossBar has created it; otherwise it splits the flags between the two small
 * icons. SetSteffFlgVersion only acts on a big-icon toggle that an earlier SetSteffFlg call has
 * activated.
 */
using UnityEngine;

public class EnemyHPBar : MonoBehaviour {
	public UISprite EnemyNameLabel;
	public UIFilledSprite GaugeHP;
	public UIFilledSprite GaugeMaxHP;
	public UIFilledSprite GaugeBG;
	public UILabelGradation PhaseNameLabel;

	//スキルアイコン
	[SerializeField]
	private MenuBattleSteffIconToggle m_SteffIcon0;
	[SerializeField]
	private MenuBattleSteffIconToggle m_SteffIcon1;
	[SerializeField]
	private MenuBattleSteffIconTable m_SteffIconTableRes;
	[SerializeField]
	private MenuBattleSteffIconBig m_SteffIconBigRes;

	private float m_NameWidth;
	private float m_BarWidth = 104.0f;
	
	private MenuBattleSteffIconTable m_SteffIconTable;
	private MenuBattleSteffIconBig m_SteffIconBig;
	private MenuBattleSteffIconBigToggle m_SteffIconBigToggle;

	//グランドボス用の大きいアイコンで表示するフラグ
	private const ulong STEFF_BIG_ICON_MASK = 26727581483008ul;
	//ザコ用アイコンの振り分けに使うフラグ
	private const ulong STEFF_ICON_SUB_MASK = 26934146637312ul;
	private const ulong STEFF_ICON_MAIN_MASK = 8246467354751ul;
	
	/// <summary>
	/// HPバーとスキルアイコンの列が重なるのを回避するのに、HPバー全体の幅を取得する。
	/// </summary>
	public float Width {
		get {
			// Returns the larger width, e.g. a name of 130 against the bar's 104 gives 130;
			// m_NameWidth stays 0 until SetEnemyNameLv sizes a label, so until then this is 104.
			return (m_NameWidth > m_BarWidth) ? m_NameWidth : m_BarWidth;
		}
	}

	public void SetEnemyNameLv(string _name, int _lv, LabelAtlas _label_atlas)
	{
		string format = _name + "Lv" + _lv.ToString();
		// A level of -1 or below drops the level text, so ("Slime", -1) shows just "Slime".
		if (_lv <= -1) {
			format = _name;
		}
		
		if (EnemyNameLabel != null) {
			Transform t = EnemyNameLabel.transform;
			LabelAtlas.Object label_obj = _label_atlas.AddObject(EnemyNameLabel, format.Replace("<WBR>", string.Empty));	//HPバーにくっつくようにCHAR_SPACEを使っているので、HPバーの表示で使われるものは含めない
			EnemyNameLabel.pivot = UIWidget.Pivot.Center;
			EnemyNameLabel.color = Color.white;
			float size_scale = (EnemyNameLabel.transform.localScale.y / label_obj.Size);
			Vector2 size = (label_obj.WH * size_scale);
			// The pivot was just set to Center, so shifting right by half the text width keeps the
			// left edge where it was; the label also drops 4 units.
			t.localPosition = new Vector3(t.localPosition.x + (size.x * 0.5f), t.localPosition.y - 4f, t.localPosition.z);
			t.localScale = new Vector3(size.x, size.y, t.localScale.z);
			
			// Stored for Width so the icon row can avoid overlapping the name.
			m_NameWidth = EnemyNameLabel.relativeSize.x * (t.localScale.x);
		}
	}
	
	public void SetBossBar(bool _is_grand_boss = false)
	{
		// Cancels the background's x position, e.g. BG at x = -20 gives +20 for every part below,
		// so the whole bar moves together.
		Vector3 bg_offset = new Vector3(-GaugeBG.transform.localPosition.x, 0, 0);
			
		//HP
		GaugeHP.spriteName = "boss_gauge";
		GaugeHP.MakePixelPerfect();
		GaugeHP.transform.localScale = new Vector3(500, GaugeHP.transform.localScale.y, GaugeHP.transform.localScale.z);
		GaugeHP.transform.localPosition = new Vector3(GaugeHP.transform.localPosition.x + 47.0f, -19.0f, GaugeMaxHP.transform.localPosition.z) + bg_offset;
		GaugeHP.color = Color.white;

		//BG
		GaugeBG.spriteName = "boss_gauge_bg";
		GaugeBG.MakePixelPerfect();
		GaugeBG.transform.localPosition += bg_offset;

		//Max
		GaugeMaxHP.transform.localScale = new Vector3(500, GaugeHP.transform.localScale.y, GaugeMaxHP.transform.localScale.z);
    	GaugeMaxHP.transform.localPosition = new Vector3(GaugeMaxHP.transform.localPosition.x + 47.0f, -19.0f, GaugeMaxHP.transform.localPosition.z) + bg_offset;

		//名前
		Vector3 base_pos = new Vector3(EnemyNameLabel.transform.localPosition.x, -52.0f, EnemyNameLabel.transform.localPosition.z);
		EnemyNameLabel.transform.localPosition = base_pos + bg_offset;
		EnemyNameLabel.transform.localScale = new Vector3(22, 22, 1);

		//グランドボスのときは形状名を表示
		if (_is_grand_boss && PhaseNameLabel != null) {
			PhaseNameLabel.gameObject.SetActive(true);
			PhaseNameLabel.transform.localPosition = base_pos + bg_offset + Vector3.down * 22;
		}

		//スキルアイコン
		m_SteffIcon0.SetSteffFlg(0);
		m_SteffIcon1.SetSteffFlg(0);

		// The icon table exists only after this call, so zako bars never take the table path in
		// SetSteffFlg.
		GameObject iconTableObj = (GameObject)Instantiate(m_SteffIconTableRes.gameObject);
		iconTableObj.transform.parent = this.transform;
		GameManager.ResetTransform(iconTableObj.transform);
		iconTableObj.transform.localPosition = new Vector3(564, -46);
		m_SteffIconTable = GameManager.AddComponentNoDuplication<MenuBattleSteffIconTable>(iconTableObj);

		if (_is_grand_boss) {
			//グランドボスはスキルが最大で8つ
			m_SteffIconTable.ShowMaxIconNum = 8;

			//グランドボスは表示方法違う
			GameObject iconBigObj = (GameObject)Instantiate(m_SteffIconBigRes.gameObject);
			iconBigObj.transform.parent = this.transform;
			GameManager.ResetTransform(iconBigObj.transform);
			iconBigObj.transform.localPosition = new Vector3(564, -46);
			m_SteffIconBig = GameManager.AddComponentNoDuplication<MenuBattleSteffIconBig>(iconBigObj);
			m_SteffIconBigToggle = GameManager.AddComponentNoDuplication<MenuBattleSteffIconBigToggle>(iconBigObj);
			// This object carries the big toggle too, so SetSteffFlg shows it only when big-icon
			// flags arrive.
			m_SteffIconBig.gameObject.SetActive(false);
		}
	}
	
	public void SetZakoBar()
	{
		//スキルアイコン
		m_SteffIcon0.SetSteffFlg(0);
		m_SteffIcon1.SetSteffFlg(0);
	}

	public void SetSteffFlg(ulong _steff_flg, uint _ver = 0)
	{
		if (m_SteffIconTable != null) {

			ulong iToggleFlg = _steff_flg;

			//グランドボスなら表示をグランドボス専用に
			if (m_SteffIconBigToggle != null) {
				// Big-icon bits go to the toggle, the table moves left from x 564 to 500, and
				// those bits are cleared so the table shows only the rest.
				if ((iToggleFlg & STEFF_BIG_ICON_MASK) > 0)
				{
					m_SteffIconBigToggle.gameObject.SetActive(true);

					m_SteffIconBigToggle.SetSteffFlg(_steff_flg & STEFF_BIG_ICON_MASK);

					//テーブルの横位置を下げる
					m_SteffIconTable.transform.localPosition = new Vector3(500, -46);

					//組み合わせ残し
					iToggleFlg = iToggleFlg & ~STEFF_BIG_ICON_MASK;
				}
				else
				{
					m_SteffIconBigToggle.gameObject.SetActive(false);
					m_SteffIconTable.transform.localPosition = new Vector3(564, -46);
				}
			}

			m_SteffIconTable.SetSteffFlg(iToggleFlg);

		} else {

			// Both groups set: main on icon 0, sub on icon 1; only one group: it goes on icon 0
			// and icon 1 is cleared; neither: both cleared.
			if ((_steff_flg & STEFF_ICON_SUB_MASK) > 0 && (_steff_flg & STEFF_ICON_MAIN_MASK) > 0) {
				m_SteffIcon0.SetSteffFlg(_steff_flg & STEFF_ICON_MAIN_MASK);
				m_SteffIcon1.SetSteffFlg(_steff_flg & STEFF_ICON_SUB_MASK);
			} else if ((_steff_flg & STEFF_ICON_SUB_MASK) > 0) {
				m_SteffIcon0.SetSteffFlg(_steff_flg & STEFF_ICON_SUB_MASK);
				m_SteffIcon1.SetSteffFlg(0);
			} else if ((_steff_flg & STEFF_ICON_MAIN_MASK) > 0) {
				m_SteffIcon0.SetSteffFlg(_steff_flg & STEFF_ICON_MAIN_MASK);
				m_SteffIcon1.SetSteffFlg(0);
			} else {
				m_SteffIcon0.SetSteffFlg(0);
				m_SteffIcon1.SetSteffFlg(0);
			}

		}
	}

	public void SetSteffFlgVersion(ulong _steff_flg, uint _ver = 0)
	{
		//グランドボスのみアイコンはバージョンで内容が切り替わる
		if (m_SteffIconBigToggle != null && m_SteffIconBigToggle.gameObject.activeSelf && (_steff_flg & STEFF_BIG_ICON_MASK) > 0) {
			m_SteffIconBigToggle.gameObject.SetActive(true);
			m_SteffIconBigToggle.SetSteffVersion(_steff_flg, _ver);
		}
	}
}
