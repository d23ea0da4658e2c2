/*
 * Shared perception service for all cars, indexed by player slot. Init must run first to size an
 * N×N table of pairwise distances and one raycaster per slot; until then Update does nothing. Each
 * frame Update fills the symmetric table for every pair of existing cars, flags pairs closer than
 * INTERESTING_MAX_DISTANCE and casts a forward ray from each car. getEventsForCar turns one row of
 * that table into near-car events placed in front or behind and to the left, right or centre
 * relative to the race direction. The braking helpers turn a drop in speed into a stopping
 * distance.
 */
using UnityEngine;

// Helps player to understand other player around him
// manage communication between player and IA


public class IAManagement : MonoBehaviour {

    
    // Static data
    public static int m_nbMaxCars;
    /// <summary>
    /// Static, so every instance shares these sizes; the most recent Init sets them.
    /// </summary>
    public static int m_arraySize;
    
    /// <summary>
    /// Pairs closer than this many metres produce eNearCar events.
    /// </summary>
    public static float INTERESTING_MAX_DISTANCE = 20;
    private bool m_IsInit = false;
    
    
    /// <summary>
    /// One cell of the pair table; Update keeps cell [i,j] equal to [j,i].
    /// </summary>
    private class AroundCar
    {
        public float m_Dist;
        public bool m_IsInteresting;

        public AroundCar()
        {
            m_Dist = 0;
            m_IsInteresting = false;
        }
    };
    
    private AroundCar [,] m_AroundCarArray;
    private IACarRayCaster[] m_arrayCasterHit;
    public float m_tunable_caster_length = 20.0f;
    /// <summary>
    /// Divisor in the braking formula, so lower grip gives longer distances.
    /// </summary>
    public float ROAD_GRIP = 0.3f;
    /// <summary>
    /// One Ray filled in by every IACarRayCaster.Update call; only the casters keep the results.
    /// </summary>
    private Ray m_casterRay = new Ray();
    
    // Use this for initialization
    void Start ()
    {
		m_IsInit = false;
	}
	
	// Use this for initialization
    public void Init(int nbCars)
	{	
		// nbCars must not exceed the length of GameMaster's player list, because Update and
		// getEventsForCar index m_players up to it. Calling Init again replaces both arrays and
		// discards old results.
		m_nbMaxCars = nbCars;
        m_arraySize = nbCars;
        if (m_AroundCarArray != null)
            m_AroundCarArray = null;
        
        
        m_AroundCarArray = new AroundCar[m_arraySize, m_arraySize];

        
        m_arrayCasterHit = new IACarRayCaster[m_arraySize];

        for (int i = 0; i < m_arraySize; ++i)
        {
            for (int j = 0; j < m_arraySize; ++j)
            {
                m_AroundCarArray[i, j] = new AroundCar();                
            }           
            m_arrayCasterHit[i] = new IACarRayCaster();
        }
        
        m_IsInit = true;

	}
	
	// Update is called once per frame
	void Update ()
    {
        // Not ready => problem
        if (!m_IsInit)
        {
            return;
        }
        GameMaster gm = GameObject.Find("/Game").GetComponent<GameMaster>();

        
        for (int i = 0; i < m_arraySize; ++i)
        {
            // Compute arrayDistance
            Transform controledCar = gm.m_players[i].m_car;
            
            if (controledCar != null)
            {

                // Only pairs with j > i are measured and then copied into [j,i]. The diagonal
                // [i,i] is never written and keeps zero distance with no interest flag, so a car
                // never reports itself.
                for (int j = i + 1; j < m_arraySize; ++j)
                {
                    AroundCar car = m_AroundCarArray[i, j];

                    Transform otherCar = gm.m_players[j].m_car;
                    // When the other car is missing, the cell keeps its old values;
                    // getEventsForCar skips missing cars, so they are not reported.
                    if (otherCar != null)
                    {
                        car.m_Dist = (controledCar.position - otherCar.position).magnitude;

                        // Example: cars 12 m apart are flagged; cars exactly 20 m apart are not.
                        if (car.m_Dist < INTERESTING_MAX_DISTANCE)
                        {
                            car.m_IsInteresting = true;
                        }
                        else
                        {
                            car.m_IsInteresting = false;
                        }

                        m_AroundCarArray[j, i].m_Dist = car.m_Dist;
                        m_AroundCarArray[j, i].m_IsInteresting = car.m_IsInteresting;
                    }
                }

                // Update raycastHit
                m_arrayCasterHit[i].Update(controledCar.transform.position, controledCar.transform.forward,
                                           m_tunable_caster_length, ref m_casterRay);
            }
        }
	}
    
    // All the info
    public void getEventsForCar(int carIdx, ref System.Collections.Generic.List<IAEvent> events)
    {
        // The list is appended to and never cleared, so the caller owns resetting it between
        // frames. A negative index or a slot without a car adds nothing.
        if (carIdx < 0)
        {
            return;
        }
        {
            AroundCar car;
            Transform otherCar;
            Vector3 v1;
            Vector3 crossVec;
            
            GameMaster gm = GameObject.Find("/Game").GetComponent<GameMaster>();


            if (gm.m_players[carIdx].m_car == null)
            {
                return;
            }
            // Classics vehicules !
            
            Transform controledCar = gm.m_players[carIdx].m_car;
            if (controledCar != null)
            {
                for (int i = 0; i < m_arraySize; ++i)
                {
                    if (gm.m_players[i].m_car == null)
                        continue;

                    otherCar = gm.m_players[i].m_car;
                    if (otherCar)
                    {
                        car = m_AroundCarArray[carIdx, i];
                        if (car.m_IsInteresting)
                        {
                            IAEvent event_near_car = new IAEvent();
                            event_near_car.m_distance = car.m_Dist;
                            event_near_car.m_event = e_eventType.eNearCar;

                            // v1 is the unit direction to the other car. The race direction is the
                            // AI path forward when this car's VehicleControlIA is enabled, and its
                            // body forward otherwise; that component must be present.
                            v1 = otherCar.transform.position - controledCar.transform.position;
                            v1.Normalize();
                            // Is the car now in front or behind
                            
                            Vector3 raceForward = controledCar.transform.forward;
                            VehicleControlIA iaControledCar = controledCar.transform.GetComponent<VehicleControlIA>();

                            if (iaControledCar.enabled)
                            {
                                raceForward = iaControledCar.GetCurrentPathForward();
                            }
                           
                            float dotBtwDirs = Vector3.Dot(v1, raceForward);

                            
                            crossVec = Vector3.Cross(v1, raceForward);
                            float up = crossVec.y;

                            // A dot of zero or below means behind. An absolute dot above 0.99,
                            // within about 8 degrees of straight ahead or behind, gives eCenter;
                            // otherwise the sign of the cross product's y chooses the side.
                            if (dotBtwDirs <= 0.0f)
                            {
                                // BEHIND
                                event_near_car.m_position = e_position.eback;
                                if (dotBtwDirs < -0.99f)
                                {
                                    event_near_car.m_direction = e_direction.eCenter;
                                }
                                else if (up < 0.0f)
                                {
                                    event_near_car.m_direction = e_direction.eLeft;
                                }
                                else
                                {
                                    event_near_car.m_direction = e_direction.eRight;
                                }
                            }
                            else // Front
                            {
                                event_near_car.m_position = e_position.eFront;
                                if (dotBtwDirs > 0.99f)
                                {
                                    event_near_car.m_direction = e_direction.eCenter;
                                }
                                else if (up < 0.0f)
                                {
                                    event_near_car.m_direction = e_direction.eLeft;
                                }
                                else
                                {
                                    event_near_car.m_direction = e_direction.eRight;
                                }
                            }
                            event_near_car.m_object = otherCar;
                            events.Add(event_near_car);
                        }
                    }
                }
            }
        }
    }
    
    public IACarRayCaster GetRayCastHitForCar(int carIdx)
    {
        // A negative index gives null; other indices must be below the Init size. The caster
        // returned is live, so its fields change on the next Update.
        if (carIdx < 0)
        {
            return null;
        }
        
        return m_arrayCasterHit[carIdx];
    }
    
    
    // Speed here in ms
    public float GetBreakingDistanceMetersFromMS(float currentSpeedMS, float wantedSpeedMS)
    {
        // Returns 0 when no slowdown is needed. Otherwise it returns 0.05 × Δv² / ROAD_GRIP; for
        // example, 20 down to 10 m/s with grip 0.3 gives 0.05 × 100 / 0.3 ≈ 16.7 m.
        float deltaSpeed = currentSpeedMS - wantedSpeedMS;
        if (deltaSpeed < 0)
            return 0.0f;
        
        return 0.05f * ((deltaSpeed * deltaSpeed) / ROAD_GRIP);
    }
    
    // Speed here in kmh
    public float GetBreakingDistanceMetersFromKMH(float currentSpeedKMH, float wantedSpeedKMH)
    {
        float deltaSpeed = currentSpeedKMH - wantedSpeedKMH;
        if (deltaSpeed < 0)
            return 0.0f;
        
        // Converts the km/h difference to m/s before applying the same formula: 72 down to 36 km/h
        // is a 10 m/s drop and gives the same 16.7 m.
        deltaSpeed *= 1000;
        deltaSpeed /= 3600;
        
        return 0.05f * ((deltaSpeed * deltaSpeed) / ROAD_GRIP);
    }

    

}
