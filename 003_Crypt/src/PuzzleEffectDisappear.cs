/*
 * Per-panel vanish effect. Setup places it over board cell _idx and hides it. Action shows the
 * panel sprite and shakes it for TIME_DISAPPEAR_PRE. iTween then calls CompleteHandler by name,
 * which hides the panel, spawns the disappear particle, and deactivates this object once that
 * particle deletes itself, so the object can be reused.
 */
using UnityEngine;

public class PuzzleEffectDisappear : MonoBehaviour {
    [SerializeField]
    private UISprite m_sprite_panel;
    [SerializeField]
    private GameObject m_obj_panel;

    private Vector3 m_base_pos = Vector3.zero;

	// Use this for initialization
	public void Awake () {
	}
	
	// Update is called once per frame
	public void Update () {
	}

    public void Setup( int _idx, GameObject _parent, UIAtlas _atlas ) {

        // Column is _idx % PANEL_NUM_W and row is _idx / PANEL_NUM_W counted from the top; the row
        // is flipped so row 0 gets the highest y. On a board 6 wide, index 7 is column 1, row 1,
        // which is one row below the top.
        m_base_pos = new Vector3(
            (_idx % PuzzleManager.PANEL_NUM_W ) * PuzzleManager.PANEL_GAP_W + PuzzleManager.PANEL_OFS_W,
            ( PuzzleManager.PANEL_NUM_H - ( _idx / PuzzleManager.PANEL_NUM_W + 1 ) ) * PuzzleManager.PANEL_GAP_H + PuzzleManager.PANEL_OFS_H,
            -1.0f
        );

        // The "00" format pads to two digits, so index 7 becomes "DisappearEffect07".
        name = "DisappearEffect" + _idx.ToString( "00" );

        transform.parent = _parent.transform;
        transform.localPosition = m_base_pos;
        transform.localScale = Vector3.one;

        // Stays inactive until Action is called.
        gameObject.SetActive( false );
        m_sprite_panel.atlas = _atlas;
    }

    public void Action( string _spr_name, int _clr_type ) {
        gameObject.SetActive( true );
        m_obj_panel.SetActive( true );

        m_sprite_panel.spriteName = _spr_name;
        m_sprite_panel.MakePixelPerfect();

        iTween.ShakePosition(
            gameObject,
            iTween.Hash(
                "amount", new Vector3( 0.01f, 0.01f, 0.0f ),
                "time", PuzzleManager.TIME_DISAPPEAR_PRE,
                "oncomplete", "CompleteHandler",
 				"oncompleteparams", "Complete"
            )
        );
    }

    /// <summary>
    /// The message argument is only the "Complete" string passed through iTween and is not read.
    /// </summary>
    private void CompleteHandler(string message) {
        m_obj_panel.SetActive( false );

        GameObject effect = EffectManager.CreateGameObject(PuzzleManager.EFF_NAME_DISAPPEAR, new Vector3( 0.0f, 0.0f, 0.0f ), new Quaternion(), Vector3.zero );
        effect.transform.parent = transform;
        effect.transform.localPosition = new Vector3( 0, 0, -30.0f );
        effect.transform.localScale = new Vector3( 200.0f, 200.0f, 1.0f );
        effect.transform.localEulerAngles = new Vector3( 0.0f, 180.0f, 0.0f );
        EffectAnimation anime = effect.GetComponent<EffectAnimation>();

        anime.AutoDelete(delegate {
            this.gameObject.SetActive( false );
        } );
    }
}
