/*
 * Shows a ranking-event notice as a tutorial text once the field has started, and finishes when
 * that text closes. The message type is derived from the current ranking event type.
 */
using UnityEngine;

//============================================================
//  ランキング開催告知
//============================================================
public class FieldEventRanking : FieldEvent
{
    private FieldScript m_field_script;

    //============================================================
    //  public functions
    //============================================================
    public FieldEventRanking(FieldScript _script) : base(FieldEvent.TYPE.RANKING)
    {
        m_field_script = _script;
    }

    //============================================================
    //  private functions
    //============================================================
    protected override bool Begin()
    {
        if ( !m_field_script.IsStarted )
        {
            return false;
        }
        // The message type is 1000 plus cur_event_type, cast to MenuTutorial.MESSAGE_TYPE; for
        // example, event type 3 gives 1003.
        int index = 1000;
        index += PlayDataManager.PlayerData.Ranking.cur_event_type;
        MenuTutorial.ShowTutorialText((MenuTutorial.MESSAGE_TYPE)index, 0.3f);
        return true;
    }

    protected override bool Loop()
    {
        return !MenuTutorial.IsShowingTutorialText();
    }

    protected override bool End()
    {
        return true;
    }
}
