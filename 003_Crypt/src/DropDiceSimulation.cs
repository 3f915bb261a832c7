/*
 * Runs a two-stage dice throw under a temporary global gravity. StartSimulation throws dice 0 and
 * 1 and starts their posture capture. Update waits for both to stop, then throws die 2 and
 * captures all three until it stops, storing the capture data in a static array and restoring
 * gravity. While a run goes on, every frame hides the dice meshes. A throw lasting seven seconds,
 * when earlier data exists, ends the run with the stored data written back instead.
 */
using UnityEngine;


public class DropDiceSimulation : MonoBehaviour
{
	private enum Phase
	{
		None,
		Dice1,
		Dice2,
		End,
	}

	[SerializeField]
	private GameObject			m_collider = null;
	[SerializeField]
	private RollOfDice[]		m_dice = new RollOfDice[DropDiceManager.DefaultDiceNum];
	[SerializeField]
	private float				m_diceRotSpeed = 16.0F;
	[SerializeField]
	private float[]				m_diceInitSpeed = new float[DropDiceManager.DefaultDiceNum];
	private bool				m_isPlayDice = false;
	private Phase               m_simulation_phase = Phase.None;

	/// <summary>
	/// Gravity in force before StartSimulation, put back when the run ends by either path.
	/// </summary>
	private Vector3				m_gravity_source;

	private float               m_Start_Time_From_Throw;
	private bool                m_Use_Old_Throw_Data;
	private static DropDiceSimulation m_inst = null;

	/// <summary>
	/// Static, so captures from one finished run carry into the next; entry 0 stays null until a
	/// run first ends normally, which keeps the timeout fallback off on the very first run.
	/// </summary>
	private static PostureCapture.CaptureDataCtx[] m_Dice_CaptureDataCtx = new PostureCapture.CaptureDataCtx[3];


	//-----

	public bool IsPlayDice { get { return m_isPlayDice; } }
	public RollOfDice[] DiceArray { get { return m_dice; } }

	//-----

	public void StartSimulation()
	{
		Debug.Log("Dice Simulation Start!!!");
		m_isPlayDice = true;

		// Physics.gravity is scene-wide, so it is saved before the override.
		m_gravity_source = Physics.gravity;
		Physics.gravity = DropDiceManager.Gravity;
		m_simulation_phase = Phase.Dice1;

		__ThrowDice(0);
		__ThrowDice(1);

		m_dice[0].PostureCaptureStart(RollOfDice.SimulationIdx.First);
        m_dice[1].PostureCaptureStart(RollOfDice.SimulationIdx.First);

		m_Use_Old_Throw_Data = false;
        m_Start_Time_From_Throw = Time.time;
	}

	public bool IsSimulationEnd()
	{
		return (m_simulation_phase == Phase.End);
	}

	public static DropDiceSimulation GetSimulation()
	{
		return m_inst;
	}

	//-----

	private void Awake()
	{
		m_inst = this;

		return;
	}
	private void OnDestroy()
    {
		m_inst = null;

		return;
    }

	private void Update()
	{
		if(m_simulation_phase == Phase.Dice1) {

			__CheckTimeout();

			__TurnOffRenderer();

			if(m_dice[0].IsStop() && m_dice[1].IsStop()) {

				Debug.Log("Simulation Time 0,1 = " + (Time.time - m_Start_Time_From_Throw));

				// The collider's children are switched on only here, so they are absent while dice
				// 0 and 1 roll and present for die 2.
				for(int i = 0; i < m_collider.transform.childCount; ++i) {
					Transform transform = m_collider.transform.GetChild(i);
					if(transform != null) {
						transform.gameObject.SetActive(true);
					}
				}


				m_dice[0].FixDice();
				m_dice[1].FixDice();

				m_dice[0].PostureCaptureEnd();
                m_dice[1].PostureCaptureEnd();
                // Capture restarts under the Second index for all three dice before die 2 is
                // thrown.
                m_dice[0].PostureCaptureStart(RollOfDice.SimulationIdx.Second);
				m_dice[1].PostureCaptureStart(RollOfDice.SimulationIdx.Second);
				m_dice[2].PostureCaptureStart(RollOfDice.SimulationIdx.Second);

				__ThrowDice(2);

				m_simulation_phase = Phase.Dice2;

				m_Start_Time_From_Throw = Time.time;
			}
		}



		//----

		else if (m_simulation_phase == Phase.Dice2)
		{

			__CheckTimeout();

			__TurnOffRenderer();

			if (m_dice[2].IsStop())
			{
				Debug.Log("Simulation Time 2 = " + (Time.time - m_Start_Time_From_Throw));

				m_dice[2].FixDice();

                m_dice[0].PostureCaptureEnd();
                m_dice[1].PostureCaptureEnd();
                m_dice[2].PostureCaptureEnd();

				// The shared data is replaced only on this normal path; the timeout path reuses it
				// unchanged.
				m_Dice_CaptureDataCtx[0] = m_dice[0].GetCaptureDataCtx();
				m_Dice_CaptureDataCtx[1] = m_dice[1].GetCaptureDataCtx();
				m_Dice_CaptureDataCtx[2] = m_dice[2].GetCaptureDataCtx();


				Physics.gravity = m_gravity_source;


				__TurnOffRenderer();

				m_simulation_phase = Phase.End;

			}
		}



		//----

        if (m_Use_Old_Throw_Data)
		{
            // Throws die 2 first if it never started, so all three are active before being fixed
            // and overwritten with the last run's capture data.
            if( (m_simulation_phase != Phase.End) ) {
				if ( !m_dice[2].gameObject.activeSelf ) {
					__ThrowDice(2);
				}

                m_dice[0].PostureCaptureEnd();
                m_dice[1].PostureCaptureEnd();
                m_dice[2].PostureCaptureEnd();

                m_dice[0].FixDice();
                m_dice[1].FixDice();
                m_dice[2].FixDice();

				m_dice[0].RewriteCaptureData(m_Dice_CaptureDataCtx[0]);
                m_dice[1].RewriteCaptureData(m_Dice_CaptureDataCtx[1]);
                m_dice[2].RewriteCaptureData(m_Dice_CaptureDataCtx[2]);


				Physics.gravity = m_gravity_source;

				__TurnOffRenderer();

                m_simulation_phase = Phase.End;
            }

            return;
        }


	}

	private void __CheckTimeout()
	{
		float time = Time.time - m_Start_Time_From_Throw;
        // Example: a throw at Time.time 10 reaches 7.0 elapsed at 17, setting the fallback flag
        // that Update acts on later in the same frame; without earlier data there is no time
        // limit.
        if (time >= 7.0F && m_Dice_CaptureDataCtx[0] != null)
        {
            Debug.Log("ERROR Time OUT ! -> Use Old Simulation Data.");
            m_Use_Old_Throw_Data = true;
			return;
        }
	}

	private void __ThrowDice(uint _idx)
	{
        m_dice[_idx].gameObject.SetActive(true);
        m_dice[_idx].Rotate(m_diceRotSpeed);
        m_dice[_idx].ThrowOnFree(m_diceInitSpeed[_idx]);
	}

	private void __TurnOffRenderer()
	{
		MeshRenderer[] meshRenderer = null;
        for (int i = 0; i < DropDiceManager.DefaultDiceNum; ++i)
        {
			// GetComponentsInChildren also returns the die's own renderer.
			meshRenderer = m_dice[i].gameObject.GetComponentsInChildren<MeshRenderer>();
			for (int j = 0; j < meshRenderer.Length; ++j)
			{
                if (meshRenderer[j] != null)
                {
					meshRenderer[j].enabled = false;
                }
            }
        }
    }
}
