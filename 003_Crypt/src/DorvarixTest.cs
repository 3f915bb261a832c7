/*
 * At start, prepares the linked CryptTest and then runs its conformity test.
 */
using UnityEngine;

public class DorvarixTest : MonoBehaviour {
	
	public Camera m_camera;
	public Transform m_model;
	
	public Prize m_prize;
	
	public CryptTest m_CryptTest;
	
	void Start () {
		m_CryptTest.Setup();
		m_CryptTest.ConformityTest();
	}
}
