/*
 * Holds the turtle template. On wake it attaches a FieldTurtleRace that points back at this
 * object, then turns off its own updates.
 */
using UnityEngine;

public class FieldTurtleRaceProperty : MonoBehaviour {

	[SerializeField]
	public FieldTurtleProperty TemplateTurtle;

	// Use this for initialization
	void Awake () {
		gameObject.AddComponent<FieldTurtleRace>().Property = this;
		
		enabled = false;
	}
}
