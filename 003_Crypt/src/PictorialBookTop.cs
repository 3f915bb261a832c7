/*
 * Shows and hides the top page of the pictorial book, animating each note button with tweeners
 * taken from a shared template object. Initialize must run first: it builds the transition pairs
 * and leaves the object inactive. Show resets the pairs, activates the object and plays the
 * transition forward; Bye plays it in reverse but leaves the object active, so Hide must
 * deactivate it afterward. The transitions run on a Coroutiner that only advances when Update
 * calls MoveNext.
 */
using UnityEngine;

public class PictorialBookTop : MonoBehaviour
{
	public class InitialParam
	{
		public GameObject BackGround;
		public GameObject[] NoteButtons;
		public GameObject TweenList;
	}

	private const string TWEENTAG_NOTE_DOWN = "TAG_NOTE_DOWN";
	private const string TWEENTAG_NOTE_FORE = "TAG_NOTE_FORE";
	private const string TWEENTAG_NOTE_NAME_SHADOW = "TAG_NOTE_NAME_SHADOW";

	private const string NAME_PLATE_SHADOW = "NamePlateShadow";



	private bool m_is_show;

	GameObject    m_back_ground;
	GameObject[]  m_notes;

	MenuTransitioner.Pair[] m_transition_data;

	/// <summary>
	/// Advanced by Update, so transitions move only while this GameObject is active.
	/// </summary>
	Coroutiner m_coroutiner = new Coroutiner();

	public bool IsShow
	{
		get { return m_is_show; }
	}


	public void Initialize(InitialParam _param)
	{
		m_back_ground = _param.BackGround;
		m_notes       = _param.NoteButtons;

		UITweener tween_note_down = null;
		UITweener tween_note_fore = null;
		UITweener tween_note_name_shadow = null;

		// Each tweener is assigned to the first tag its callWhenFinished contains, and when
		// several tweeners match one tag the last one wins.
		var tweeners = _param.TweenList.GetComponents<UITweener>();
		if (tweeners != null) {
			foreach(var tweener in tweeners) {
				if (tweener.callWhenFinished.Contains(TWEENTAG_NOTE_DOWN)) {
					tween_note_down = tweener;
				}
				else if (tweener.callWhenFinished.Contains(TWEENTAG_NOTE_FORE)) {
					tween_note_fore = tweener;
				}
				else if (tweener.callWhenFinished.Contains(TWEENTAG_NOTE_NAME_SHADOW)) {
					tween_note_name_shadow = tweener;
				}
			}
		}

		var transition_datas = new System.Collections.Generic.List<MenuTransitioner.Pair>();

		// Each note gets a down and a fore pair, plus a shadow pair only when it has a direct
		// child named NamePlateShadow.
		foreach(var note_button in m_notes) {
			transition_datas.Add(new MenuTransitioner.Pair(tween_note_down, note_button, false));
			transition_datas.Add(new MenuTransitioner.Pair(tween_note_fore, note_button, false));
			var name_plate_shadow = note_button.transform.Find(NAME_PLATE_SHADOW);
			if (name_plate_shadow != null) {
				transition_datas.Add(new MenuTransitioner.Pair(tween_note_name_shadow, name_plate_shadow.gameObject, false));
			}
		}

		m_transition_data = transition_datas.ToArray();


		gameObject.SetActive(false);
		m_is_show = false;
	}

	public void Show(System.Action _end_action = null)
	{
		// Called before activation so the tweens start from their initial state rather than where
		// a previous Bye left them.
		MenuTransitioner.SetupTransition(m_transition_data, false);

		gameObject.SetActive(true);
		m_is_show = true;

		m_coroutiner.Start(
			MenuTransitioner.StartTransition(
				m_transition_data,
				false,
				_end_action));
	}

	/// <summary>
	/// Plays the transition in reverse; _end_action is the place to call Hide once it ends.
	/// </summary>
	public void Bye(System.Action _end_action = null)
	{
		m_coroutiner.Start(
			MenuTransitioner.StartTransition(
				m_transition_data,
				true,
				_end_action));
	}

	public void Hide()
	{
		m_is_show = false;
		gameObject.SetActive(false);
	}

	void Update()
	{
		m_coroutiner.MoveNext();
	}
}
