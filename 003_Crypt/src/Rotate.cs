/*
 * Spins the object around its local Y axis at Speed degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
  public float Speed = 360.0f;

	void Start ()
	{
	  
	}
	
	void Update ()
	{
    transform.Rotate(Time.deltaTime * Speed * Vector3.up );
	}
}
