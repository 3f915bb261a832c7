/*
 * Links each dropped die to the simulated die with the same name, hides both sets and runs the
 * simulation to its end, then has the drop manager build its table and play.
 */
using UnityEngine;
using System.Collections;

public class DoropDiceLauncher : MonoBehaviour {
	public DropDiceManager m_mngr;
	public DropDiceSimulation sim;
	// Use this for initialization
	IEnumerator Start () {
		// Yielding first delays the linking by one frame.
		yield return null;

		RollOfDice[] dices_of_drop = (m_mngr != null)? m_mngr.DiceArray: null;
		RollOfDice[] dices_of_simu = sim.GetComponentsInChildren<RollOfDice>();
		int drop_num = dices_of_drop.Length;
		int simu_num = dices_of_simu.Length;

		//コンポーネントのコネクト
		for( int di = 0; di < drop_num; di++){
			for( int si = 0; si < simu_num; si++ ){
				// Dice are paired by GameObject name; if several simulated dice share a name, the
				// last match sets m_posture_capture.
				if( dices_of_drop[di].name == dices_of_simu[si].name ){
					PostureCapture pst_cap = dices_of_simu[si].gameObject.GetComponent<PostureCapture>();
					if( pst_cap != null ){
						dices_of_drop[di].m_posture_capture = pst_cap;
						pst_cap.SetPostureDest(0,dices_of_drop[di].gameObject);
					}
				}
			}
		}	
		//非表示
		for( int di = 0; di < drop_num; di++){
			dices_of_drop[di].gameObject.SetActive(false);
		}	
		for( int si = 0; si < simu_num; si++){
			dices_of_simu[si].gameObject.SetActive(false);
		}	

		//シミュレート
		sim.StartSimulation();
		// Polls once per frame until the simulation reports its end.
		while ( !sim.IsSimulationEnd() ){
			yield return null;
		}
		//データの取得
		m_mngr.CreateDropItemTable();
		//開始
		m_mngr.IsPlayDice = true;
		m_mngr.gameObject.SetActive(true);
		m_mngr.Play();
	}
	
	// Update is called once per frame
	void Update () {
	}
}
