/*
 * Shakes the object back and forth along one direction around a stored local position. The shake
 * runs in waves whose strength decays from one wave to the next. Afterward the object snaps back,
 * can deactivate itself, and calls OnComplete. Every Play variant goes through __Play, which
 * activates the object, stores the rest position and loop flag, and starts Shake. A looping shake
 * runs until StopLoop clears the flag. A non-zero MoveDir fixes the direction; zero picks a random
 * planar one each time Shake starts.
 */
using UnityEngine;

using System.Collections;

public class MenuShake : MonoBehaviour
{
    private const float RANDOM_AXIS_DIFF = 60.0f;

    bool m_is_loop;

    Vector3 m_pos_set = Vector3.zero;
    Vector3 m_move_dir = Vector3.zero;
    public Vector3 MoveDir
    {
        get { return m_move_dir; }
        set { m_move_dir = value; }
    }

    public System.Action OnComplete { get; set; }

    public void Play(Vector3 _pos, bool _auto_off = true, float _wave_num = 3.0f, float _shake_time = 0.3f, float _wave_value = 10.0f, bool _is_random = false)
    {
        __Play(_pos, _auto_off, _wave_num, _shake_time, _wave_value, _is_random, false);
    }
    public void PlayRandom(Vector3 _pos, bool _auto_off = true, float _wave_num = 3.0f, float _shake_time = 0.3f, float _wave_value = 10.0f)
    {
        Play(_pos, _auto_off, _wave_num, _shake_time, _wave_value, true);
    }
    public void PlayLoop(Vector3 _pos, bool _auto_off = true, float _wave_num = 3.0f, float _shake_time = 0.3f, float _wave_value = 10.0f, bool _is_random = false)
    {
        __Play(_pos, _auto_off, _wave_num, _shake_time, _wave_value, _is_random, true);
    }

    private void __Play(Vector3 _pos, bool _auto_off, float _wave_num, float _shake_time, float _wave_value, bool _is_random, bool _is_loop)
    {
        gameObject.SetActive(true);
        m_pos_set = _pos;
        transform.localPosition = _pos;
        m_is_loop = _is_loop;
        StartCoroutine(Shake(_wave_num, _shake_time, _wave_value, _auto_off, _is_random ));
    }

    /// <summary>
    /// Reads m_pos_set and m_is_loop set by __Play, so a direct call reuses whatever the last Play
    /// stored.
    /// </summary>
    public IEnumerator Shake(float _wave_num, float _shake_time, float _wave_value, bool _auto_off = true, bool _is_random = false)
    {
        Vector3 dir = (m_move_dir == Vector3.zero) ? new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) : m_move_dir;
        dir = dir.normalized;
        float fTimeCnt = 0f;
        float fTimeCntOneWave = 0f;
        // Defaults give 0.3 / 3 = 0.1 s per wave.
        float fWaveTime = _shake_time / _wave_num;
        float fWave = _wave_value;
        float power = fWave;

        bool bChange = false;
        while ( m_is_loop || fTimeCnt < _shake_time )
        {
            fTimeCnt += Time.deltaTime;
            fTimeCntOneWave += Time.deltaTime;
            // The first wave uses the full _wave_value. After that, each wave multiplies fWave by
            // 0.7 and picks power between half and all of it: with 10, the second wave has fWave 7
            // and power in [3.5, 7].
            if( fTimeCntOneWave >= fWaveTime ){
                fTimeCntOneWave -= fWaveTime;
                fWave *= 0.7f;
                power = Random.Range(fWave * 0.5f, fWave);
                bChange = false;
            }
            // In random mode, halfway through each wave the direction turns to a random angle 60
            // to 300 degrees away from the current one, so it never stays near the old axis.
            // bChange limits this to once per wave.
            if( _is_random && fTimeCntOneWave >= fWaveTime * 0.5f & bChange == false ){
                float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                angle = Random.Range(angle + RANDOM_AXIS_DIFF, angle + 360.0f - RANDOM_AXIS_DIFF );
                dir = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
                dir = dir.normalized;
                bChange = true;
            }
            float wave_length = CalcShakeParam(fTimeCntOneWave, fWaveTime, power);
            transform.localPosition = m_pos_set + dir.normalized * wave_length;
            yield return null;
        }

        transform.localPosition = m_pos_set;       // 最後に設定値に戻す
        if( _auto_off ){
            gameObject.SetActive(false);
        }
        if(OnComplete != null) OnComplete();
    }

    /// <summary>
    /// One full sine period per wave: at 0.025 s of a 0.1 s wave the result is sin(90°) × power,
    /// the positive peak; at 0.075 s it is the negative peak.
    /// </summary>
    float CalcShakeParam( float _cur_time, float _wave_time, float _wave_value )
    {
        float radian = _cur_time / _wave_time;
        return Mathf.Sin(radian * 360.0f * Mathf.Deg2Rad ) * _wave_value;
    }

    /// <summary>
    /// The loop ends on the next frame only if the total elapsed time already exceeds _shake_time,
    /// which it does once a loop has run longer than that.
    /// </summary>
    public void StopLoop()
    {
        m_is_loop = false;
    }
}
