/*
 * Destroys every root object except one named "RESTART", one per frame, until none remain, then
 * loads the "Release" scene.
 */
using UnityEngine;
using System.Collections;

public class RestartScene : MonoBehaviour
{
    /*
	 * Use this for initialization
	 */
	private IEnumerator Start ()
	{
        
		// 残ったオブジェクトの除去
		while (true) {
        	bool b_delete = false;
    		Object[] objs = FindObjectsOfType(typeof(Transform));
    		foreach (Object obj in objs) {
				if (obj == null) {
    				continue;
				}
	
    			if (string.Compare(obj.name, "RESTART") == 0) {
    				continue;
				}
	
            	Transform	tr = (Transform)obj;
    			if (tr.parent == null) {
    				Destroy(tr.gameObject);
            		b_delete = true;
            		// Destroy takes effect at the end of the frame, so the loop yields and rescans
            		// rather than continuing over stale roots.
            		break;
    			}
    		}
    		
		    if (!b_delete) {
    			break;
   			}   			
   			
		    yield return null;
		}
		Debug.Log("######## ALL RELEASED!!!!!! #########"); yield return null;
		Application.LoadLevel("Release");
	}
}
