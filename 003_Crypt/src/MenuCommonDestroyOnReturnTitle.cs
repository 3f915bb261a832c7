/*
 * Registers this GameObject with GameManager's return-to-title destroy list in Awake and
 * unregisters it when destroyed.
 */
using UnityEngine;


/// <summary>
/// タイトルに戻るときに破棄されるオブジェクト.
/// </summary>
public class MenuCommonDestroyOnReturnTitle : MonoBehaviour
{
	void Awake()
	{
        GameManager.AddObjectDestroyOnReturnTitle(gameObject);
	}
    void OnDestroy()
    {
        GameManager.RemoveObjectDestroyOnReturnTitle(gameObject);
    }
}
