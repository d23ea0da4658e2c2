/*
 * Runs a loading screen. Each frame it spins m_target about the world up axis and switches on
 * m_cine1 once level 1 has fully streamed. After BloomADonf records a start time, it ramps the
 * main camera's bloom intensity. OnGUI shows the average streaming progress of all levels in the
 * bottom-right corner.
 */
using UnityEngine;

public class BootDemo : MonoBehaviour
{
    public Transform m_target;
    public Transform m_cine1;
    /// <summary>
    /// Zero means the bloom has not started. BloomADonf stores Time.time here, and Update ramps the
    /// bloom only while this is non-zero.
    /// </summary>
    private float m_time_startbloom = 0.0f;
    private bool m_binit;
    private bool m_bstartseq;


    public float m_rotate_speed = 5.0f;
    public float m_duration = 10;
    public float m_bloom_duration = 3;

    GUIStyle st = new GUIStyle();

    void FirstInit()
    {
    }

    void Update()
    {


        if (!m_binit)
        {
            FirstInit();
            m_binit = true;
        }

        // TARGET!
        if (m_target)
        {
            m_target.transform.Rotate(Vector3.up * Time.deltaTime * m_rotate_speed, Space.World);
        }

        // LOADING LEVEL 1
        if (Application.GetStreamProgressForLevel(1) == 1.0f && !m_bstartseq)
        {
            // The flag is set here so the cinematic object is switched on once, not on every later
            // frame.
            m_bstartseq = true;

            m_cine1.active = true;
        }

        if (m_time_startbloom != 0)
        {
            BloomAndFlares flare = Camera.main.GetComponent<BloomAndFlares>();
            if (flare)
            {
                float alpha = Time.time - m_time_startbloom;
                // The elapsed time is capped at the duration so the lerp factor stops at 1. With a
                // duration of 3 and 1.5 s elapsed, the factor is 0.5 and the intensity is 100.4.
                if (alpha >= m_bloom_duration)
                {
                    alpha = m_bloom_duration;
                }
                flare.bloomIntensity = Mathf.Lerp(0.8f, 200.0f, alpha / m_bloom_duration);
            }
        }
    }

    void OnGUI()
    {
        float loadaverate = 0.0f;
        for (int i=0;i<Application.levelCount;i++)
        {
            loadaverate += Application.GetStreamProgressForLevel(i);
        }
        st.normal.textColor = Color.black;
        // Dividing by the level count gives the mean progress in 0..1, which is then scaled to a
        // percent. For example, three levels at 1, 1 and 0.4 show "Loading:80%".
        loadaverate /= Application.levelCount;
        loadaverate *= 100;
        GUI.Label(
            new Rect(Screen.width - 100, Screen.height - 20, 100, 200), 
            "Loading:" + (int)loadaverate + "%", st);
    }

    void BloomADonf()
    {
        Debug.Log("in BloomADonf() ...");
        m_time_startbloom = Time.time;
    }


}
