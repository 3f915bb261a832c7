/*
 * Tracks a running combo against a countdown. Add either extends the combo or restarts it,
 * depending on whether the timer is still above zero, and then refills the timer to TIME_COMBO.
 * FixedUpdate drains the timer while the puzzle is not paused, and Reset clears both the count and
 * the timer.
 */
using UnityEngine;
using System;

public class PuzzleCombo : MonoBehaviour {
    public int m_combo_count { get; private set; }

    public AudioSource AUDIO_SOURCE_COMBO;
    public AudioClip SE_COMBO;
    private float[] SE_PITCH = new float[10] {
        1.0f,
        1.059633f,
        1.1223241f,
        1.1896025f,
        1.2599388f,
        1.3348624f,
        1.414373f,
        1.4984709f,
        1.5879205f,
        1.6819572f,
    };
    private float m_combo_timer = 0;
    [SerializeField]
    private PuzzleManager m_puzzle_manager;

    public void Awake() {
        m_combo_count = 0;
    }

	// Use this for initialization
	public void Start () {
	    
	}
	
	// Update is called once per frame
	public void Update () {
        
    }

    public void FixedUpdate() {
        if (m_puzzle_manager.IsPause()) { return; }

        m_combo_timer = Math.Max(0.0f, m_combo_timer - Time.deltaTime);
    }

    // コンボ加算
    public int Add() {
        // A hit after the timer has expired yields 0, not 1. For example, the first Add returns 0,
        // a second Add inside the window returns 1, and a third returns 2.
        m_combo_count = m_combo_timer > 0.0f ? ++m_combo_count : 0;
        m_combo_timer = PuzzleManager.TIME_COMBO;

        return m_combo_count;
    }

    // リセット
    public void Reset() {
        m_combo_timer = 0;
        m_combo_count = 0;
    }
}
