/*
 * Drives a vehicle on its own each frame by turning path and sensor data into throttle, steering
 * and handbrake values, which it passes to the vehicle's SetInput. Update resolves the path, the
 * manager and the vehicle on the first frame. It then runs a fixed pipeline: measure the car
 * state, start or continue an overtake, react to nearby cars, move the objective along the looping
 * path, derive the steering angle and throttle, and finally smooth and send the inputs. The steps
 * pass results through shared fields such as m_currentObjectivePosition,
 * m_angle_to_current_objective and the axis values, so their order matters. A car that stays
 * almost still for over 100 frames switches to a reversing mode until it faces its objective
 * again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class VehicleControlIA : MonoBehaviour 
{
    private const float EVALUATE_OBJECTIVE_DT = 0f; 
    /// <summary>
    /// Degrees; _EvaluateObjective compares the signed angle to the objective against this.
    /// </summary>
    private const float MAXIMAL_ANGLE_TO_OBJECTIVE = 10f;
    private const float MAXIMAL_SQR_DISTANCE_TO_OBJECTIVE = 900f;
    private const float MINIMAL_SQR_DISTANCE_TO_OBJECTIVE = 4f;
    private const float PREVIOUS_ANGLE_COEF = 0.05f;
    /// <summary>
    /// Used only as the divisor that turns a km/h speed excess into a throttle reduction in
    /// _ComputeIdealSpeed, e.g. 20 km/h too fast removes 0.4.
    /// </summary>
    private const float MAX_SPEED_ALLOWED = 50f;
    /// <summary>
    /// 1/3.6, converts km/h to m/s for the anticipation distance.
    /// </summary>
    private const float KMH_TO_MS = 0.277777778f;
    private const bool ENABLE_AVOIDANCE = true;
    private const bool ENABLE_OVERTAKE = true;
    /// <summary>
    /// In km/h; a front event starts an overtake only above this speed.
    /// </summary>
    public const float MIN_OVERTAKING_SPEED =30f;
    
    
    /// <summary>
    /// Stays -1 until _FirstInit asks GameMaster for the index by the vehicle's name; the manager
    /// uses it to return this car's events and raycast.
    /// </summary>
    public int m_carIndex = -1;

    /// <summary>
    /// Avoidance flags are reset and recomputed each frame by _ComputeAvoidance; left/right keep
    /// their forced steering in _SetInputs, front makes _ComputeIdealSpeed leave the throttle
    /// alone.
    /// </summary>
    public bool m_LeftAvoidance;
    public bool m_RightAvoidance;
    public bool m_FrontAvoidance;

    private IAManagement m_IA_Manager;
    public VehicleScript m_current_vehicle;
    public float m_VerticalAxis;
    public float m_HorizontalAxis;
    /// <summary>
    /// Previous frame's final axis values, captured by _ComputeCarState and blended in by
    /// _SetInputs.
    /// </summary>
    public float m_VerticalAxis_Old;
    public float m_HorizontalAxis_Old;
    public float m_HBrake;

    public Path m_optimal_path;     // Path to follow
    public int m_index_current_objective;   // The current objective is at m_index_current_objective in the path
    public float m_time_last_evaluate_objective;    // Last time we called _EvaluateObjective
    /// <summary>
    /// Signed degrees: the magnitude comes from Vector2.Angle, and the value is positive when the y
    /// of forward × objective is non-negative, which in Unity's left-handed axes means the
    /// objective is to the right or straight ahead/behind.
    /// </summary>
    public float m_angle_to_current_objective;   // Angle to current target
    public float m_distance_to_current_objective;

    public float m_previous_angle_to_current_objective;
    public AvoidanceUnit m_avoidanceUnit;
	
	private bool m_binit;
	public bool m_isStuck;
    public bool m_isRearGear;
    public bool m_isOvertaking;
    public bool m_isAvoiding;
    public List<IAEvent> m_IA_EventList;

	/// <summary>
	/// Compared with Rigidbody.angularVelocity magnitude, which is in radians per second.
	/// </summary>
	public float m_tunable_angular_velocity_too_much = 1.0f;
	public float m_tunable_angle_too_much = 30.0f;
	/// <summary>
	/// Scales the distance to the objective by 2*(1-value), so 0.9 keeps 20% of it and 1 keeps
	/// none.
	/// </summary>
	public float m_tunable_breaking_aggressivity = 0.9f;
    /// <summary>
    /// Seconds of travel at current speed used to place the objective ahead of the car.
    /// </summary>
    public float m_tunable_path_anticipation_time_S = 0.9f;

    /// <summary>
    /// These 2D vectors store world z in x and world x in y; all of them use the same swap, so
    /// angles between them stay consistent.
    /// </summary>
    private Vector2 m_vcar = new Vector2();
    private Vector2 m_velocity = new Vector2();
    private Vector2 m_vobjective = new Vector2();

    public float m_distanceToOptimalPath;
    public float m_curSpeedKMH;
    private Vector3 m_currentPathFw = new Vector3();
    public Vector3 m_currentObjectivePosition;
    public Vector3 m_currentObjectiveForward;
    private Vector3 m_diff_carvobjective = new Vector3();

	/// <summary>
	/// Counts consecutive frames under 0.5 km/h; reversing counts it back down.
	/// </summary>
	private int m_stuckTime;

    private Vector3 m_p1 = new Vector3();
    private Vector3 m_p2 = new Vector3();

    
	// Use this for initialization
	void Start () 
    {
        m_VerticalAxis = 0;
        m_HorizontalAxis = 0;
        m_HBrake = 0;
		m_binit = false;
	}

    void Update()
    {
		// Scene lookups are deferred to the first Update so the objects they find are expected to
		// exist by then.
		if(!m_binit)
		{
			_FirstInit();
			m_binit = true;
		}

        if (m_current_vehicle == null)
            return;

		// In stuck mode the normal pipeline and _SetInputs are skipped, so the stuck counter only
		// decreases and inputs are sent raw, without smoothing.
		if(m_isStuck)
		{
			_ComputeCarState();
			executeRearMovement();
            m_current_vehicle.SetInput( m_VerticalAxis, m_HorizontalAxis, m_HBrake);
			return;
		}
			


        _ComputeCarState();


        // The overtake is not started or advanced while avoiding a side or front car.
        if(!m_isAvoiding)
            _ComputeOvertake();
        _ComputeAvoidance();

        // During an overtake the objective comes from the avoidance unit, so the path
        // interpolation must not overwrite it.
        if(!m_isOvertaking)
            _EvaluateObjective();          // May modify m_current_objective depending on avoidance strategy

        _ComputeIdealDirection();
        _ComputeIdealSpeed();

        _SetInputs();


        _DrawCross(m_currentObjectivePosition, 2f, Color.green);
    }


    /// <summary>
    /// Draws three axis-aligned lines of length 2*size centred on p, visible only in the scene
    /// view.
    /// </summary>
    void _DrawCross(Vector3 p, float size_in, Color color_in)
    {
        m_p1 = p;  m_p1.y -= size_in;
        m_p2 = p;  m_p2.y += size_in;
        Debug.DrawLine(m_p1, m_p2, color_in);

        m_p1 = p;  m_p1.x -= size_in;
        m_p2 = p;  m_p2.x += size_in;
        Debug.DrawLine(m_p1, m_p2, color_in);

        m_p1 = p;  m_p1.z -= size_in;
        m_p2 = p;  m_p2.z += size_in;
        Debug.DrawLine(m_p1, m_p2, color_in);
    }

	void _FirstInit()
	{
        // Absolute scene paths; if "/IA/optimal" or "/Game" is missing, the chained GetComponent
        // call throws.
        m_optimal_path = transform.Find("/IA/optimal").GetComponent("Path") as Path;
        m_IA_Manager = GameObject.Find("/Game").GetComponent<IAManagement>();

        m_current_vehicle = this.GetComponent("VehicleScript") as VehicleScript;
        
        m_currentObjectivePosition = new Vector3();
        m_currentObjectiveForward = new Vector3();

        GameMaster gm = GameObject.Find("/Game").GetComponent<GameMaster>();
        m_carIndex = gm.GetIndexForCar(m_current_vehicle.transform.name);

        m_avoidanceUnit = new AvoidanceUnit(m_current_vehicle.transform);

        m_IA_EventList = new List<IAEvent>(10);
	}


    /// <summary>
    /// Reads m_VerticalAxis as left by the previous frame, so the speed correction accumulates
    /// frame to frame instead of being recomputed from zero.
    /// </summary>
    void _ComputeIdealSpeed()
    {
        
        // On ne change pas de X si on veut éviter la collision.         eFrontAvoidance est géré dans _ComputeAvoidance ci-dessous
        if(m_FrontAvoidance)
            return;

        // The point's max speed is compared directly with a km/h speed.
        float objective_matchspeed = m_optimal_path.m_points[m_index_current_objective].m_maxspeed;
        float current_speed = m_current_vehicle.CurrentVelocityKMH;
        float distfromobj = m_distance_to_current_objective;

        // Example: 50 m to the objective with aggressivity 0.9 gives 50*2*0.1 = 10 m of room to
        // brake.
        distfromobj = distfromobj * 2f * (1 - m_tunable_breaking_aggressivity);

        float distance = m_IA_Manager.GetBreakingDistanceMetersFromKMH(current_speed, objective_matchspeed);
        // Braking to the target speed fits in the room: full throttle, or half throttle once the
        // turn is 45° or more (22.5° while overtaking).
        if (distance < distfromobj)
        {
            float maxAngle = 45f;
            if (m_isOvertaking) maxAngle /= 2f;
            if (Mathf.Abs(m_angle_to_current_objective) < maxAngle)
                m_VerticalAxis = 1f;
            else
                m_VerticalAxis = .5f;
        }
        else
        {
            // Too fast: 80 km/h against 60 subtracts 20/50 = 0.4; too slow adds throttle the same
            // way.
            m_VerticalAxis -= (current_speed - objective_matchspeed) / MAX_SPEED_ALLOWED;
        }

        // If there is overSteer, decrease speed a little so the car stays on its correct trajectory.
        if (SlidesTooMuch())
        {
            // Caps throttle at half while sliding.
            m_VerticalAxis = Mathf.Clamp(m_VerticalAxis, -1.0f, 0.5f);
        }

        

        m_HBrake = 0;
        // Sharp turns above 5 km/h pull the handbrake and cut another 0.5 of throttle.
        if (current_speed > 5&& Mathf.Abs(m_angle_to_current_objective)> 45f)
        {
            m_HBrake = 1;
            m_VerticalAxis -= .5f;
        }
        
    }


    void _ComputeCarState()
    {
        // Must run before anything else changes the axes so _SetInputs can blend against last
        // frame's final values.
        m_VerticalAxis_Old = m_VerticalAxis;
        m_HorizontalAxis_Old = m_HorizontalAxis;
        // Save stuff from previous frame
        m_previous_angle_to_current_objective = m_angle_to_current_objective;
        // --

        m_vcar.x = m_current_vehicle.transform.forward.z;
        m_vcar.y = m_current_vehicle.transform.forward.x;

        m_velocity.x = m_current_vehicle.GetComponent<Rigidbody>().velocity.z;
        m_velocity.y = m_current_vehicle.GetComponent<Rigidbody>().velocity.x;
        
        m_diff_carvobjective = m_currentObjectivePosition - m_current_vehicle.transform.position;
        m_distance_to_current_objective = m_diff_carvobjective.magnitude;


        // Standstill (dot product 0) also counts as rear gear, which makes _SetInputs force some
        // forward throttle.
        m_isRearGear = (Vector2.Dot(m_velocity, m_vcar) <= 0);

        // The list is reused; the manager appends this car's current events into it.
        m_IA_EventList.Clear();
        m_IA_Manager.getEventsForCar(m_carIndex, ref m_IA_EventList);

        // Get kmh speed
        m_curSpeedKMH = m_current_vehicle.CurrentVelocityKMH;

        // Cur Path forward
        m_currentPathFw.x = m_vobjective.y;
        m_currentPathFw.y = 0f;
        m_currentPathFw.z = m_vobjective.x;
        m_currentPathFw.Normalize();

        // Compute distance to optimal path
        Vector3 d = Vector3.Cross(m_diff_carvobjective, m_currentPathFw);
        
        // Because the direction is unit length, |diff × dir| is the car's distance from the line
        // through the objective along that direction; a zero direction gives 0.
        m_distanceToOptimalPath = d.magnitude;
    }

    void _ComputeIdealDirection()
    {
        Vector3 objective;
        // Threshold in metres: 40 km/h gives 10, and anything under 8 km/h is floored at 2.
        float anticipationCoef = m_current_vehicle.CurrentVelocityKMH * 0.25f;

        anticipationCoef = Mathf.Max(anticipationCoef, 2.0f);

        // Far from the objective (or overtaking), aim at its position; near it, align with the
        // objective's forward instead.
        if(m_isOvertaking || m_distance_to_current_objective > anticipationCoef)
        {
            objective = m_currentObjectivePosition - m_current_vehicle.transform.position;
            objective.Normalize();
            m_vobjective.x = objective.z;
            m_vobjective.y = objective.x;
            m_angle_to_current_objective = Vector2.Angle(m_vcar, m_vobjective);
            // Optimisation : On peut sans doute déterminer son sens plus rapidement que ca 
            Vector3 cross = Vector3.Cross(m_current_vehicle.transform.forward, objective);
            // A cross.y of exactly 0 counts as positive.
            float sign = cross.y;
            sign = sign < 0 ? -1f : 1f;
            m_angle_to_current_objective *= sign;
        }
        else
        {
            // Lors d'une bifurcation du path, on peut avoir une grosse coupure (T).
            // --> Utilisation de la forward du point pour éviter que la voiture tourne trop tot.
            objective = m_currentObjectiveForward;
            m_vobjective.x = objective.z;
            m_vobjective.y = objective.x;
            m_angle_to_current_objective = Vector2.Angle(m_vcar, m_vobjective);

            Vector3 cross = Vector3.Cross(m_current_vehicle.transform.forward, objective);
            float sign = cross.y;
            sign = sign < 0 ? -1f : 1f;
            m_angle_to_current_objective *= sign;
        }
    }
    /// <summary>
    /// Called before _ComputeAvoidance, so it reads the event list filled earlier this frame by
    /// _ComputeCarState.
    /// </summary>
    void _ComputeOvertake()
    {
        m_isOvertaking = false;

        // An active unit keeps the overtake going regardless of speed; only starting one needs
        // more than 30 km/h.
        if (m_avoidanceUnit.IsActive())
        {
            m_isOvertaking = true;
            m_avoidanceUnit.Update();
        }
        else
        {
            if (m_IA_EventList != null)
            {
                // Only the first front event above the speed threshold starts an overtake.
                foreach (IAEvent ia_event in m_IA_EventList)
                {
                    if (ia_event.m_position == e_position.eFront && 
                        m_current_vehicle.CurrentVelocityKMH > MIN_OVERTAKING_SPEED)
                    {
                        m_isOvertaking = true;
                        m_avoidanceUnit.Init(ia_event.m_object, ia_event.m_direction);
                        break;
                    }
                }
            }
            
        }

        // Re-checked after Init: if the unit did not become active, the overtake flag is cleared
        // and the objective is left unchanged.
        if (m_avoidanceUnit.IsActive())
        {
            m_currentObjectivePosition = m_avoidanceUnit.getTarget();
            m_currentObjectiveForward = m_avoidanceUnit.getTargetFw();
        }
        else
            m_isOvertaking = false;
    }


    /// <summary>
    /// Writes axes that later steps respect: front avoidance makes _ComputeIdealSpeed return early,
    /// and side flags stop _SetInputs from replacing the steering.
    /// </summary>
    void _ComputeAvoidance()
    {

        m_isAvoiding = false;
        m_RightAvoidance = false;
        m_LeftAvoidance = false;
        m_FrontAvoidance = false;

        foreach (IAEvent ia_event in m_IA_EventList)
        {
            // The loop ends after the first front avoidance.
            if (m_FrontAvoidance)
                break;

            if (ia_event.m_position == e_position.eFront)
            {
                VehicleScript vs = ia_event.m_object.GetComponent<VehicleScript>();

                float angle_to_other_car = 0f;
                bool is_car = false;
                // Stays -1 for obstacles without an enabled VehicleScript and is then passed as
                // the target speed of the braking distance.
                float speed = -1f;

                if (vs != null && vs.enabled)
                {
                    is_car = true;
                    Vector3 fw = vs.GetVelocityVector();
                    fw.Normalize();
                    angle_to_other_car = GetOrientedAngle(transform.forward, fw);
                    speed = vs.CurrentVelocityKMH;
                }


                // Side reactions apply only to enabled vehicles closer than 6 m, and only when no
                // reaction has been chosen yet this frame.
                if (ia_event.m_direction == e_direction.eLeft 
                    && ia_event.m_distance < 6f
                    && !m_RightAvoidance
                    && !m_LeftAvoidance
                    && !m_FrontAvoidance)
                {
                    if (is_car)
                    {
                        if (angle_to_other_car > 0f)
                        {
                            m_isAvoiding = true;
                            // Forces the steering to at least 0.5 in the positive direction,
                            // keeping any stronger value.
                            m_HorizontalAxis = Mathf.Clamp(m_HorizontalAxis, 0.5f, 1f);
                            m_LeftAvoidance = true;
                        }
                    }

                }
                else
                    if (ia_event.m_direction == e_direction.eRight
                        && ia_event.m_distance < 6f
                        && !m_RightAvoidance
                        && !m_LeftAvoidance
                        && !m_FrontAvoidance)
                {
                    if (is_car)
                    {
                        if (angle_to_other_car < 0f)
                        {
                            m_isAvoiding = true;
                            m_HorizontalAxis = Mathf.Clamp(m_HorizontalAxis, -1f, -0.5f);
                            m_RightAvoidance = true;
                        }
                    }
                }
                else
                    if (ia_event.m_direction == e_direction.eCenter)
                {
                    float cur_speed_kmh = m_current_vehicle.CurrentVelocityKMH;
                    float breaking_dist = m_IA_Manager.GetBreakingDistanceMetersFromKMH(cur_speed_kmh, speed);

                    // Example: an obstacle 20 m ahead with a 16 m braking distance gives 14 < 16,
                    // so the car brakes with throttle at -0.5 or lower.
                    if (ia_event.m_distance - 6f < breaking_dist)
                    {
                        m_isAvoiding = true;
                        m_VerticalAxis = Mathf.Clamp(m_VerticalAxis, -1f, -0.5f);
                        m_FrontAvoidance = true;
                    }

                }
            }
        }
    }

  
  


    void _SetInputs()
    {
        // Mixage
        m_VerticalAxis = (m_VerticalAxis+m_VerticalAxis_Old*2) / 3f;
        m_HorizontalAxis = (m_HorizontalAxis+2*m_HorizontalAxis_Old) / 3f;

        if (m_isRearGear)
        {
            // When rolling backward or stopped, throttle stays between 0.2 and 1 so the car pushes
            // forward.
            m_VerticalAxis = Mathf.Clamp(m_VerticalAxis, 0.2f, 1f);
        }
        else
        {
            m_VerticalAxis = Mathf.Clamp(m_VerticalAxis, -1f, 1f);
        }

        if (m_current_vehicle.CurrentVelocityKMH < 0.5)
        {
            m_stuckTime++;
            // Counted in frames, so the time before reversing depends on frame rate.
            if (m_stuckTime > 100)
            {
                m_isStuck = true;
            }
        }
        else
            m_stuckTime = 0;

        if (!m_LeftAvoidance && !m_RightAvoidance)
            m_HorizontalAxis = m_angle_to_current_objective / m_current_vehicle.MaxSteerAngle;
        m_HorizontalAxis = Mathf.Clamp(m_HorizontalAxis, -1f, 1f);
        m_current_vehicle.SetInput(m_VerticalAxis, m_HorizontalAxis, m_HBrake);
    }


    void _EvaluateObjective()
    {
        // Runs at most once per Time.time value; m_time_last_evaluate_objective starts at 0.
        if (m_time_last_evaluate_objective < Time.time)
        {
            m_time_last_evaluate_objective = Time.time;

            Vector2 v1, v2;
            v2.x = m_optimal_path.m_points[m_index_current_objective].gameObject.transform.forward.z;
            v2.y = m_optimal_path.m_points[m_index_current_objective].gameObject.transform.forward.x;
            v1.x = m_current_vehicle.transform.position.z - m_optimal_path.m_points[m_index_current_objective].gameObject.transform.position.z;
            v1.y = m_current_vehicle.transform.position.x - m_optimal_path.m_points[m_index_current_objective].gameObject.transform.position.x;

            // v1 points from the objective point to the car, and v2 is the point's forward, both
            // as (z, x).
            v1.Normalize();

            float cosine = Vector2.Dot(v2, v1);

            // The path is treated as a loop: the index after the last point is 0.
            int nextIndex = m_index_current_objective + 1;
            if (nextIndex == m_optimal_path.m_points.Count)
            {
                nextIndex = 0;
            }

            float distToObjective = (m_current_vehicle.transform.position - m_optimal_path.m_points[m_index_current_objective].gameObject.transform.position).magnitude;
            float distToNextObjective = (m_current_vehicle.transform.position - m_optimal_path.m_points[nextIndex].gameObject.transform.position).magnitude;

            // True when the car lies behind the point relative to its forward (cosine below -0.2,
            // about 101.5° or more), meaning it has not reached the point yet.
            bool passed_point = (cosine < -0.2f);

            // Car is outside point's actionradius 
            if (distToObjective > m_optimal_path.m_points[m_index_current_objective].m_actionRadius)
            {
                if (passed_point && m_angle_to_current_objective < MAXIMAL_ANGLE_TO_OBJECTIVE)
                {
                    lerpObjectiveValues(distToObjective, distToNextObjective);
                    return;
                }
            }
            
            // Whatever the radius test gave, a car still behind the point keeps the same index and
            // only refreshes the interpolated target.
            if (passed_point)
            {
                lerpObjectiveValues(distToObjective, distToNextObjective);
                return;
            }


            // ----- Point suivant
            m_index_current_objective++;
            if (m_index_current_objective == m_optimal_path.m_points.Count)
            {
                m_index_current_objective = 0;
            }

            // The distances were measured before the index moved, so the first one is to the point
            // just left.
            lerpObjectiveValues(distToObjective, distToNextObjective);
        }
    }

    void lerpObjectiveValues(float distToCurrentObjective, float distToNextObjective)
    {
        lerpObjectiveValuesAnticipationBased(distToCurrentObjective, distToNextObjective);
    }

    void lerpObjectiveValuesAnticipationBased(float distToCurrentObjective, float distToNextObjective)
    {
        // Next and previous indices wrap around the point list.
        int i = m_index_current_objective + 1;
        if (i == m_optimal_path.m_points.Count)
        {
            i = 0;
        }
        int j = m_index_current_objective - 1;
        if (j < 0)
        {
            j = m_optimal_path.m_points.Count - 1;
        }

        Vector3 v1, v;
        Vector3 v0 = m_optimal_path.m_points[j].gameObject.transform.position;
        Vector3 v2 = m_optimal_path.m_points[m_index_current_objective].gameObject.transform.position;
        Vector3 v3 = m_optimal_path.m_points[i].gameObject.transform.position;
        Vector3 vc = m_current_vehicle.transform.position;




        // Distance from CurrentPoint to NextPoint 
        float dist = m_current_vehicle.CurrentVelocityKMH * KMH_TO_MS;
        // Example: 72 km/h is 20 m/s, which at 0.9 s gives an 18 m lead.
        dist *= m_tunable_path_anticipation_time_S;
        
        v1 = v3 - v2;
        float distVertices = v1.magnitude;

        float t;
        
        if (dist < distToCurrentObjective)
        {
            // The lead is shorter than the distance to the point: 18 m of 40 gives t = 0.95, 95%
            // of the way from the car to the point. Lerp clamps t to 1, and at standstill t = 0.5
            // aims halfway.
            t = dist / distToCurrentObjective;
            t += .5f;
            v = Vector3.Lerp(vc, v2, t);
        }
        else
        {
            // The leftover lead moves along the segment to the next point: 18 - 10 = 8 m of a 20 m
            // segment gives t = 0.4.
            dist -= distToCurrentObjective;
            t = dist / distVertices;
            v = Vector3.Lerp(v2, v3, t);
        }
        
        m_currentObjectivePosition = v;
        // The forward always comes from the current point, which _ComputeIdealDirection uses when
        // close.
        m_currentObjectiveForward = m_optimal_path.m_points[m_index_current_objective].gameObject.transform.forward;

        // DEBUG
        _DrawCross(v2, 3f, Color.red);
        _DrawCross(v3, 3f, Color.blue);
    }

    /// <summary>
    /// Moves straight to the next point (wrapping) when the manager's raycast for this car reports
    /// no hit, and draws the ray red up to a hit or yellow at full caster length.
    /// </summary>
    void _AnticipateObjective()
    {
        int nextIndex = m_index_current_objective + 1;
        if (nextIndex == m_optimal_path.m_points.Count)
        {
            nextIndex = 0;
        }

        IACarRayCaster rc = m_IA_Manager.GetRayCastHitForCar(m_carIndex);
        if (rc != null)
        {
            bool hit = rc.m_cast;
            if (hit)
                Debug.DrawLine(rc.m_origin, rc.m_rayCastHit.point, Color.red);
            else
                Debug.DrawLine(rc.m_origin, rc.m_origin + rc.m_direction * m_IA_Manager.m_tunable_caster_length, Color.yellow);

            if (!hit)
                m_index_current_objective = nextIndex;
        }



    }

    void executeRearMovement()
    {
        Vector3 objective;
        objective = m_currentObjectivePosition - m_current_vehicle.transform.position;
        objective.Normalize();
        m_vobjective.x = objective.z;
        m_vobjective.y = objective.x;
        // Unsigned angle here; only cross.y picks the steering side, and m_vcar comes from this
        // frame's _ComputeCarState.
        m_angle_to_current_objective = Vector2.Angle(m_vcar, m_vobjective);
        // Optimisation : On peut sans doute déterminer son sens plus rapidement que ca 
        Vector3 cross = Vector3.Cross(m_current_vehicle.transform.forward, objective);
        float sign = cross.y;

        // Reverses while the objective is more than 20° off the nose or the car is slower than 5
        // km/h; reversing steers to the side opposite the objective.
        if (Mathf.Abs(m_angle_to_current_objective) > 20f || m_current_vehicle.CurrentVelocityKMH < 5f)
        {
            m_VerticalAxis = -1;
            m_HorizontalAxis = sign < 0 ? 1f : -1f;
            m_stuckTime--;
        }
        else
        {
            m_isStuck = false;
        }
        // Stuck mode starts with the counter at 101, so reversing lasts at most 101 frames;
        // leaving early keeps the remaining count, so a car that stays slow becomes stuck again
        // sooner.
        if (m_stuckTime == 0)
        {
            m_isStuck = false;
        }
    }

  

    bool SlidesTooMuch()
    {
        // Spinning faster than the tunable limit counts as sliding at any speed.
        if( m_current_vehicle.GetComponent<Rigidbody>().angularVelocity.magnitude
                      > m_tunable_angular_velocity_too_much)
        {
            
            return true;
        }

        // Above 20 km/h, it also slides when the velocity points more than the tunable angle away
        // from this frame's objective direction.
        if(m_current_vehicle.CurrentVelocityKMH > 20f)
        {
            Vector2 norm = m_velocity.normalized;
            float angle = Vector2.Angle(norm, m_vobjective);
            if(angle > m_tunable_angle_too_much)
                return true;
        }

        return false;
    }


    void _debug_AvoidObstacle()
    {
    }


    // ----- PUBLIC 
    public Vector3 GetCurrentPathForward()
    {
        // Horizontal unit vector built in _ComputeCarState from the previous frame's objective
        // direction.
        return m_currentPathFw;
    }

    public float GetDistanceToOptimalPath()
    {
        return m_distanceToOptimalPath;
        
    }

    float GetOrientedAngle(Vector3 v1, Vector3 v2)
    {
        // The magnitude comes from Vector2.Angle on the implicit Vector2 conversions (x and y
        // components); the sign is the sign of cross.y.
        float angle = Vector2.Angle(v1, v2);
        Vector3 cross = Vector3.Cross(v1,v2) ;
        angle *= cross.y/Mathf.Abs(cross.y);
        return angle;
    }


    /// <summary>
    /// Editor-only debug drawing; it needs _FirstInit to have run, which also creates
    /// m_avoidanceUnit.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (m_optimal_path != null && m_current_vehicle != null)
        {
            Vector2 v_next;            // Removing Y (2d)
            v_next.x = m_currentObjectiveForward.z;
            v_next.y = m_currentObjectiveForward.x;
            Vector2 objective = new Vector2(m_currentObjectivePosition.z, m_currentObjectivePosition.x);
            objective.Normalize();
            Vector3 disttoobj = m_currentObjectivePosition - m_current_vehicle.transform.position;
            disttoobj.Normalize();
            {
                // Draw perpendicular
                Vector3 v3 = new Vector3(objective.y, 0, objective.x);
                Gizmos.color = Color.blue;
                Gizmos.DrawLine(m_current_vehicle.transform.position, m_current_vehicle.transform.position + v3);
            }


            // Draw ray to next point
            Gizmos.color = Color.red;
            Gizmos.DrawLine(m_current_vehicle.transform.position, m_current_vehicle.transform.position + m_currentObjectiveForward);

            Gizmos.color = Color.yellow;
            // Yellow: unit direction from the car toward the current objective.
            Gizmos.DrawLine(m_current_vehicle.transform.position, m_current_vehicle.transform.position + disttoobj);

            




                Gizmos.color = Color.green;
                if (SlidesTooMuch())
                {
                    Gizmos.color = Color.red;
                }
            if(m_isStuck)
            {
                Gizmos.color = Color.black;
            }
            // Draw Event
			float anticipationCoef = m_current_vehicle.CurrentVelocityKMH * 0.25f;

			anticipationCoef = Mathf.Max(anticipationCoef, 2.0f);
			
            m_avoidanceUnit.DrawDebug();


            if (m_LeftAvoidance)
            {
                Gizmos.color = Color.magenta;
                // The side spheres sit one unit left or right of the car and two units up; the
                // gray front sphere sits two units up.
                Gizmos.DrawSphere(m_current_vehicle.transform.position - m_current_vehicle.transform.right + Vector3.up +Vector3.up, 1f);
            }
            if (m_RightAvoidance)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawSphere(m_current_vehicle.transform.position + m_current_vehicle.transform.right + Vector3.up + Vector3.up, 1f);
            }
            if (m_FrontAvoidance)
            {
                Gizmos.color = Color.gray;
                Gizmos.DrawSphere(m_current_vehicle.transform.position + Vector3.up + Vector3.up, 1f);
            }
        }
    }
}
