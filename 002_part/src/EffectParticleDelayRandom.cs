/*
 * Holds back the attached particle system's emission for a random delay at start, then turns
 * emission on once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class EffectParticleDelayRandom : MonoBehaviour
{
	public float startRandom;
	public float endRandom;

	public EffectParticleDelayRandom()
	{
		endRandom = 3f;
	}

	public virtual IEnumerator Start()
	{
		gameObject.particleSystem.enableEmission = false;
		// Random.Range with floats can return either bound, so the defaults give a delay from 0 to
		// 3 seconds.
		var rand = UnityEngine.Random.Range(startRandom, endRandom);
		yield return new WaitForSeconds(rand);
		gameObject.particleSystem.enableEmission = true;
	}

	public virtual void Update()
	{
	}

	public virtual void Main()
	{
	}
}
