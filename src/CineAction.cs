/*
 * Runs one scripted cutscene step. On its first Update it performs the configured action on the
 * targets and starts a timer. Once m_duration has passed it activates the next step's object and
 * enables that step's CineAction, so steps chain one after another. OnEnable resets the flags, so
 * a step that is enabled again runs from the start.
 */
using UnityEngine;

public class CineAction : MonoBehaviour
{
    
	// Config
	public enum Action { e_JustWait = -1, e_Activate, e_DesActivate, e_LoadLevel, e_ActivateComponent, e_DesactivateComponent, e_SendMessageTo };
    
    public Action m_action;
    public Transform[] m_targets;
    public string[] m_arguments;
    public float m_duration;
	public Transform m_next_cineaction;		// Desable Current, Activate (enable) the next
	public bool m_then_desactivate;
    
    // Motor
    private bool m_binit;
    private bool m_bterm;
    private float m_timestart;
    
    
   
	// Use this for initialization
    void  OnEnable()
    {
        // Resetting here means enabling the component again replays Init and the timer.
        m_binit = false;
        m_timestart = 0;
		m_bterm = false;
    }

    void  Init()
    {
        if( m_action == Action.e_Activate)
        {
            for (int i = 0; i < m_targets.Length; i++)
            {
                m_targets[i].active = true;
            }
        }
        
        if( m_action == Action.e_DesActivate)
        {
            for (int i = 0; i < m_targets.Length; i++)
            {
                m_targets[i].active = false;
            }
        }
		
        if( m_action == Action.e_LoadLevel)
        {
			if( m_arguments.Length == 1)
			{
           		Application.LoadLevel( m_arguments[0] );
			}				
        }

		if( m_action == Action.e_ActivateComponent)
        {
          	for (int i=0; i < m_targets.Length; i++)
			{
				for ( int j=0; j < m_arguments.Length; j++)
				{
					// Components are looked up by type name from m_arguments, and names that match
					// nothing are skipped.
					Behaviour mb = m_targets[i].GetComponent(m_arguments[j] ) as Behaviour;
					if( mb )
						mb.enabled = true;
				}
			}
        }		
 		
		if( m_action == Action.e_DesactivateComponent)
        {
          	for (int i=0; i < m_targets.Length; i++)
			{
				for ( int j=0; j < m_arguments.Length; j++)
				{
					Behaviour mb = m_targets[i].GetComponent(m_arguments[j] ) as Behaviour;
					if( mb )
						mb.enabled = false;
				}
			}
        }		
		
		if( m_action == Action.e_SendMessageTo && m_arguments.Length >= 2)
		{
			string component_name = m_arguments[0];
			string message_name = m_arguments[1];
			
          	for (int i=0; i < m_targets.Length; i++)
			{
				Component mb = m_targets[i].GetComponent(component_name );
				if( mb )
				{
					// The whole m_arguments array, including the component and message names in
					// slots 0 and 1, is passed as the message parameter.
					mb.SendMessage( message_name, m_arguments );
				}
			}
		}
		
        // The timer starts only after the action has run, so m_duration is measured from that
        // point.
        m_timestart = Time.time;
    }

    void  Term()
    {
		if( m_next_cineaction )
		{
			// The next step's object is activated before its CineAction is enabled.
			m_next_cineaction.active = true;
			CineAction ca = m_next_cineaction.GetComponent<CineAction>();
			if( ca )
				ca.enabled = true;
		}
		
		if( m_then_desactivate )
		{
			enabled = false;
		}

    }

    // Update is called once per frame
    void Update()
    {
        if (!m_binit)
        {
            Init();
            m_binit = true;
        }

        // For example, with m_timestart 5 and m_duration 2, Term runs on the first frame after
        // time 7. The m_bterm flag keeps it from running a second time.
        if (m_binit && !m_bterm && m_timestart + m_duration < Time.time)
        {
            Term();
            m_bterm = true;
        }

    }

}
