/*
 * Runs one overtaking manoeuvre of the parent car around a single slower target as a small state
 * machine. Init arms it, moving from eStopped to eSetuping, only when the target is near its
 * racing line, slower, not itself avoiding, and a cooldown has passed. Update must then be called
 * every step: it computes two waypoints beside the target and walks eSetuping, ePoint1, ePoint2
 * and back to eStopped, or ends early when conditions fail. While ePoint1 or ePoint2 is active,
 * getTarget gives the point to steer to: first beside and behind the target, then beside and ahead
 * of it.
 */
using UnityEngine;

//////////////////////////////////////////////
// Avoidance Unit
//////////////////////////////////////////////
public class AvoidanceUnit
{
    public static float SIDE_DIST_AVOIDANCE = 5.0f; // 5m sur le cote de part et d'autre
    public static float FRONT_DIST_AVOIDANCE = 5.0f;
    public static float BACK_DIST_AVOIDANCE = 5.0f;
    /// <summary>
    /// Seconds after a stop stamped by UpdateAbort before Init accepts a new target.
    /// </summary>
    public static float GAP_BTW_RESTART = 2.0f;

    public enum eAvoidanceState
    {
        eStopped = 0,
        eChecking,
        eSetuping,
        ePoint1, // a cote du vehicule 1
        ePoint2, // a cote du vehicule 1 devant 
        eDone,
        /// <summary>
        /// Set by Update when a step fails; the next Update call then runs UpdateAbort and returns
        /// to eStopped, so HasAborted is true only between those two calls.
        /// </summary>
        eAbording
    };

    eAvoidanceState m_currentState;
    e_direction m_sideAvoidance;
    
    Transform m_parent;
    Transform m_target;
    Vector3 m_entryPoint;
    Vector3 m_exitPoint;
    /// <summary>
    /// Read only by UpdateCheck: zero means no distance has been recorded yet.
    /// </summary>
    float m_lastTargetDistance;
    /// <summary>
    /// Time.fixedTime of the last UpdateAbort; UpdateDone does not change it, so a finished pass
    /// allows an immediate restart.
    /// </summary>
    float m_lastTimeRun;
    

    


    public AvoidanceUnit(Transform parent)
    {
        m_parent = parent;
        m_target = null;
        m_entryPoint = new Vector3();
        m_exitPoint = new Vector3();
        m_lastTargetDistance = 0.0f;
        m_currentState = eAvoidanceState.eStopped;
        m_sideAvoidance = e_direction.eLeft;
        m_lastTimeRun = 0.0f;
    }


    public 
    void Init(Transform target, e_direction dir)
    {
        // Only a stopped unit can be armed; a running manoeuvre keeps its target and side.
        if (m_currentState != eAvoidanceState.eStopped)
            return;
        
        // The target must carry a VehicleControlIA component, since its enabled flag is read
        // without a null test.
        VehicleControlIA iaOtherAI = target.GetComponent<VehicleControlIA>();
        if (iaOtherAI.enabled && iaOtherAI.m_isAvoiding)
        {
            // avoider essaye d'eviter, je ne fais rien
            return;
        }

        // Example: an abort at fixedTime 10.0 blocks Init until 12.0.
        if ((Time.fixedTime - m_lastTimeRun) < GAP_BTW_RESTART)
            return;


        float distToPath = iaOtherAI.GetDistanceToOptimalPath();

        // Only a target within 2 m of its own optimal path and slower than the parent is chosen;
        // otherwise the unit simply stays stopped.
        if (distToPath < 2.0f)
        {
           VehicleScript avoiderVehicleScript = target.GetComponent<VehicleScript>();
           if (avoiderVehicleScript.CurrentVelocityKMH < m_parent.GetComponent<VehicleScript>().CurrentVelocityKMH)
           {
               m_sideAvoidance = dir;
               // Starting at eSetuping makes the first Update build the waypoints before anything
               // steers to them.
               m_currentState = eAvoidanceState.eSetuping;
               m_target = target;
           }
        }
    }

    public void Stop()
    {
        // Also stamps the cooldown time, so Init must wait GAP_BTW_RESTART seconds afterwards.
        UpdateAbort();
    }
    
    public void Update()
    {
        // Calling Update with no target also runs UpdateAbort, which restamps m_lastTimeRun and so
        // restarts the cooldown on every such call.
        if (m_target == null)
        {
            UpdateAbort();
            return;
        }
        
        // A target that becomes faster than the parent, or a parent under 30 km/h, stops the unit
        // at once without passing through eAbording.
        if (m_target.GetComponent<VehicleScript>().CurrentVelocityKMH > m_parent.GetComponent<VehicleScript>().CurrentVelocityKMH)
        {
            UpdateAbort();
            return;
        }
        if (m_parent.GetComponent<VehicleScript>().CurrentVelocityKMH < VehicleControlIA.MIN_OVERTAKING_SPEED)
        {
            UpdateAbort();
            return;
        }

        bool bContinue = true;
        VehicleControlIA iaMe = m_parent.GetComponent<VehicleControlIA>();
        VehicleControlIA iaOtherAI =m_target.GetComponent<VehicleControlIA>();
        if (iaMe.enabled && iaOtherAI.enabled)
        {
            // Positive when the parent is further from the optimal line than the target; for
            // example 7.5 − 2.0 = 5.5 m exceeds 5 and ends the run. This check is skipped unless
            // both AI components are enabled.
            float dist = iaMe.GetDistanceToOptimalPath() - iaOtherAI.GetDistanceToOptimalPath();
            if (dist > 5.0f)
            {
                bContinue = false;
            }
        }

        if (bContinue)
        {

            switch (m_currentState)
            {
                case eAvoidanceState.eChecking:
                    bContinue = UpdateCheck();
                    break;
                case eAvoidanceState.eSetuping:
                    bContinue = UpdateSetup();
                    break;
                case eAvoidanceState.ePoint1:
                    bContinue = UpdatePoint1();
                    break;
                case eAvoidanceState.ePoint2:
                    bContinue = UpdatePoint2();
                    break;
                case eAvoidanceState.eDone:
                    bContinue = UpdateDone();
                    break;
                case eAvoidanceState.eAbording:
                    bContinue = UpdateAbort();
                    break;
            }
        }
        // Only this check and a false UpdateCheck lead here; the step handlers for setup and the
        // two points always return true.
        if (!bContinue)
        {
            m_currentState = eAvoidanceState.eAbording;
        }
    }

    public bool HasAborted()
    {
        return m_currentState == eAvoidanceState.eAbording;
    }
    
    public bool HasFinished()
    {
        // eStopped counts as finished even when it was reached through an abort.
        return m_currentState == eAvoidanceState.eStopped || m_currentState == eAvoidanceState.eDone;
    }
    
    public bool IsActive()
    {
        return m_currentState != eAvoidanceState.eStopped &&
               m_currentState != eAvoidanceState.eDone &&
               m_currentState != eAvoidanceState.eAbording;
    }
    
    public Vector3 getTarget()
    {
        // Outside ePoint1 and ePoint2 the zero vector is returned, which cannot be told apart from
        // a real waypoint at the world origin.
        if (m_currentState == eAvoidanceState.ePoint1)
            return m_entryPoint;
        if (m_currentState == eAvoidanceState.ePoint2)
            return m_exitPoint;
        return new Vector3(0, 0, 0);
    }

    public Vector3 getTargetFw()
    {
        // Entry and exit share the same sideways offset, so this is the target's race direction as
        // of the last waypoint update; with no target it falls back to the parent's forward.
        if (m_target)
            return (m_exitPoint - m_entryPoint).normalized;
        return m_parent.transform.forward;
    }
    
    public void DrawDebug()
    {
        // Uses Gizmos, so it only draws when called from a gizmo-drawing callback.
        if (m_currentState == eAvoidanceState.ePoint1 || m_currentState == eAvoidanceState.ePoint2)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(m_entryPoint, m_exitPoint);
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(m_parent.transform.position + new Vector3(0,2,0), 1);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(m_target.transform.position + new Vector3(0, 2, 0), 1);
            // on est en train d'ecouler le chemin avant de doubler
        }
    }
    
    #region private_methods

    
    private 
    bool UpdateCheck()
    {
        // The first call only records the gap; a later call moves to eSetuping when the gap has
        // shrunk, otherwise it returns false and Update marks an abort.
        if (m_lastTargetDistance == 0)
        {
            Vector3 dist = m_parent.transform.position - m_target.transform.position;
            m_lastTargetDistance = dist.magnitude;
            return true;
        }
        Vector3 dist2 = m_parent.transform.position - m_target.transform.position;
        float newDist = dist2.magnitude;
        if (newDist < m_lastTargetDistance)
        {
            // ca se rassemble
            m_currentState = eAvoidanceState.eSetuping;
            return true;
        }

        return false;
    }

    private bool UpdateSetup()
    {
        //  on met les infos a jour
        UpdatePathPoints();

        m_currentState = eAvoidanceState.ePoint1;
        return true;
    }

    private bool UpdatePoint1()
    {
        // Waypoints are rebuilt each step from the target's current position, so they move with
        // it; once the entry point is no longer ahead, the exit point takes over.
        UpdatePathPoints();
        if (!IsInFront(m_entryPoint))
        {
            m_currentState = eAvoidanceState.ePoint2;
        }
        return true;
    }

    private bool UpdatePoint2()
    {
        UpdatePathPoints();
        if (!IsInFront(m_exitPoint))
        {
            // Passing the exit point ends the manoeuvre through UpdateDone, clearing the target
            // without starting the cooldown.
            UpdateDone();
        }
        return true;
    }

    private bool UpdateDone()
    {
        m_currentState = eAvoidanceState.eStopped;
        m_target = null;
        return true;
    }

    private bool UpdateAbort()
    {

        m_lastTimeRun = Time.fixedTime;
        m_currentState = eAvoidanceState.eStopped;
        m_target = null;

        return true;
    }

    private void UpdatePathPoints()
    {
        if (m_currentState == eAvoidanceState.eStopped ||
            m_currentState == eAvoidanceState.eDone ||
            m_currentState == eAvoidanceState.eAbording)
            return;

        VehicleControlIA iaOtherVehicleControl = m_target.GetComponent<VehicleControlIA>();

        // Uses the target's path direction when its AI is enabled, otherwise its body forward.
        Vector3 raceForward = m_target.transform.forward;
        if (iaOtherVehicleControl.enabled)
        {
            raceForward = iaOtherVehicleControl.GetCurrentPathForward();            
        }

        m_entryPoint = m_target.transform.position;
        m_exitPoint = m_target.transform.position;
        
        m_entryPoint -= raceForward * BACK_DIST_AVOIDANCE;
        m_exitPoint += raceForward * FRONT_DIST_AVOIDANCE;


        // Cross(up, forward) gives the horizontal right-hand vector. Example: target at the origin
        // heading (0,0,1) gives a side vector of (1,0,0); eRight puts entry at (5,0,-5) and exit
        // at (5,0,5), while the other side gives x = −5.
        raceForward = Vector3.Cross(Vector3.up, raceForward);
        if (m_sideAvoidance == e_direction.eRight)
        {
            m_entryPoint += raceForward * SIDE_DIST_AVOIDANCE;
            m_exitPoint += raceForward * SIDE_DIST_AVOIDANCE;
        }
        else
        {
            m_entryPoint -= raceForward * SIDE_DIST_AVOIDANCE;
            m_exitPoint -= raceForward * SIDE_DIST_AVOIDANCE;
        }

    }
    
    
    private bool IsInFront(Vector3 point)
    {
        // Height is dropped before normalising so that slopes do not change the test; a point
        // exactly at the parent normalises to zero and is treated as not in front.
        Vector3 dirTopoint = point - m_parent.transform.position;
        dirTopoint.y = 0;
        
        Vector3 raceForward = m_parent.transform.forward;
        VehicleControlIA iaOtherVehicleControl =  m_target.GetComponent<VehicleControlIA>();

        if (iaOtherVehicleControl.enabled)
        {
            raceForward = iaOtherVehicleControl.GetCurrentPathForward();
        }

        raceForward.y = 0;
        
        dirTopoint.Normalize();

        
        // A dot above 0.5 means the point lies within about 60 degrees of the race direction.
        float DotFront = Vector3.Dot(raceForward, dirTopoint);
        bool isInFront = DotFront > 0.5f;

        return isInFront;
    }
    
    #endregion

}
