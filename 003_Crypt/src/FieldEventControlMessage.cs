/*
 * Shows the field control message as a field event and waits for it to close. Begin returns false
 * until the field is started, no fade is playing and the fade has reached its faded-in state, then
 * sets up and opens the message. Loop returns true only once ControlMessage.IsShowing turns false.
 */
using UnityEngine;

//============================================================
//  演出管理
//============================================================
public class FieldEventControlMessage : FieldEvent
{
	private FieldScript m_field_script;

    //============================================================
    //  public functions
    //============================================================
	public FieldEventControlMessage(FieldScript _script) : base(FieldEvent.TYPE.CONTROL_MESSAGE)
    {
		m_field_script = _script;
    }

    //============================================================
    //  private functions
    //============================================================
	protected override bool Begin()
    {
		Debug.Log("FieldEventControlMessage Begin");

		if ( !m_field_script.IsStarted )
        {
			return false;
        }

		if ( MenuFade.IsPlaying() )
        {
			return false;
        }

		if ( !MenuFade.IsFadeIn() )
        {
			return false;
        }

		// The message is configured with this key, depth, position and colour preset before Open
		// is called.
		ControlMessage.Setup( "control_message_field",
							   ControlMessage.DepthLevel.System,
							   ControlMessage.ApperPos.BottomField,
							   ControlMessage.ColorPresetType.Default );
		ControlMessage.Open();

       	return true;
	}

	protected override bool Loop()
	{
		if ( !ControlMessage.IsShowing )
		{
			return true;
		}
		return false;
	}

	protected override bool End()
	{
		return true;
	}
}
