/*
 * Drives a car built from a Rigidbody and four WheelColliders. Controller components push axis
 * values through SetInput; each frame Update copies them into the working axes, runs the gearbox
 * and engine audio, then resets the controller values so a frame with no SetInput call reads zero
 * throttle, zero steering and a full handbrake. FixedUpdate measures speed from the change in
 * position, sets steering and drag, and derives engine RPM from the grounded rear wheels and the
 * current gear ratio. It then applies torque, handbrake, airborne force, grip stiffness, freeze
 * and dirt in that order, so later steps overwrite the wheel torques set by earlier ones. OnGUI
 * shows a debug panel that edits engine torque live and holds grip values until its Update button
 * copies them into the fields.
 */
using UnityEngine;

public class VehicleScript : MonoBehaviour 
{

	//----------SOME VARIABLES TO TWEAK-------
	public bool binputs =true;
	/// <summary>
	/// Besides blocking input, this makes ManageFreeze pin the body to its pose from the start of
	/// the physics step.
	/// </summary>
	public bool bfreeze = false;
	/// <summary>
	/// While set, SetInput discards controller values and ManageFreeze pushes against horizontal
	/// velocity with the handbrake held.
	/// </summary>
	public bool bforcebreak = false;
	
	/// <summary>
	/// Setting both drive flags selects the four-wheel split below; with neither set,
	/// ManageAcceleration1 applies no motor torque.
	/// </summary>
	public bool IsFrontWheelDrive = true;
	public bool IsBackWheelDrive = false;
	public float MaxSteerAngle= 30;
	/// <summary>
	/// Multiplied by the torque-curve value, gear ratio, throttle and split, then divided by the
	/// wheel load.
	/// </summary>
	public float EngineTorque = 600;	// maximum torque the motor can generate-
	/// <summary>
	/// With zero throttle the driven wheels get brakeTorque = EngineInertia * gear ratio * split;
	/// with a ratio of 3 and split 1 that is 300.
	/// </summary>
	public float EngineInertia = 100f; 
	/// <summary>
	/// Not a wheel brake: when CurrentGear &gt; 0 and throttle is negative it becomes negative
	/// motor torque, e.g. 10000 * -0.3 = -3000 on each driven wheel at split 1 and load 1.
	/// </summary>
	private float BrakeTorque = 10000;	// maximum brake torque (at standstill) applied to all wheels (using the brake pedal)-
	public float HBrakeTorque = 1000;	// brake torque applied to the rear wheels using the handbrake-
	/// <summary>
	/// FixedUpdate clamps EngineRPM into [MinEngineRPM, MaxEngineRPM] after deriving it from the
	/// wheels.
	/// </summary>
	public float MaxEngineRPM = 6000;	// maximum value of engine's rpm-
	/// <summary>
	/// Automatic gearbox only; shifting down needs this to be above MinEngineRPM, since EngineRPM
	/// never drops below that.
	/// </summary>
	public float EngineRPMShiftDown = 1200; // shift down the gears if the RPM is below this value-
	public float MinEngineRPM = 700f; // should be constant; right?-
	/// <summary>
	/// Evaluated at the clamped EngineRPM; the result multiplies EngineTorque directly.
	/// </summary>
	public AnimationCurve TqCurve = AnimationCurve.Linear(0f, 0f, 700f, 10000f);
	/// <summary>
	/// Used only when both drive flags are set; otherwise each axle's split is 1.
	/// </summary>
	public float FourWheel_FrontTorqueSplit = 0.6f; // torque split front-back for 4WD-
	public float FourWheel_BackTorqueSplit = 0.4f;
	/// <summary>
	/// Grip stiffness blends from Low + High at standstill down to High once squared speed reaches
	/// the progression length.
	/// </summary>
	public float LowSpeedGripStiffnessFront = 0.01f;
	public float HighSpeedGripStiffnessFront = 0.004f;
	public float LowSpeedGripStiffnessFrontForward = 0.01f;
	public float HighSpeedGripStiffnessFrontForward = 0.004f;
	/// <summary>
	/// Compared with squared speed in m/s, so 400 means the blend ends at 20 m/s.
	/// </summary>
	public float LengthGripForceProgressionFront = 400;
	public float LowSpeedGripStiffnessBack = 0.01f;
	public float HighSpeedGripStiffnessBack = 0.004f;
	public float LowSpeedGripStiffnessBackForward = 0.01f;
	public float HighSpeedGripStiffnessBackForward = 0.004f;
	public float LengthGripForceProgressionBack = 400;
	
	/// <summary>
	/// Captured in Start; FixedUpdate reassigns centerOfMass from it each step, so the offset is
	/// added once, not accumulated.
	/// </summary>
	public Vector3 OriginalCenterOfMass = Vector3.zero;
	/// <summary>
	/// Also added to the world position where the boost force is applied, without rotation by the
	/// car's orientation.
	/// </summary>
	public Vector3 CenterOfMassOffset = new Vector3(0,-1.5f,0);
	
	public float BoostForce = 5;
	/// <summary>
	/// Drag coefficient used in the drag formula in FixedUpdate.
	/// </summary>
	public float m_Cdrag = 0.006f;
	
	/// <summary>
	/// Upper clamp for the four wheel-load divisors.
	/// </summary>
	public float max_wheel_load = 6;

	//-----------PRIVATE VARIABLES--
	Vector3 forceOnNotGroundedWheels = new Vector3(0, -450f, 0.0f);
	/// <summary>
	/// All four must be assigned; FixedUpdate and its helpers read every one of them each step.
	/// </summary>
	public WheelCollider FrontLeftWheel, FrontRightWheel, BackLeftWheel, BackRightWheel;
	GameObject gameevents_obj = null;
	/// <summary>
	/// Start replaces any inspector value with the child named "aero"; Update reads its
	/// AudioSource.
	/// </summary>
	public GameObject aero_obj;
	/// <summary>
	/// When set, Start instantiates it under the car and Update feeds it engine parameters through
	/// VehicleAudio.
	/// </summary>
	public GameObject caraudioPrefab = null;
	public GameObject caraudio = null;
	
	/// <summary>
	/// Working axes, written only in Update and read by the physics steps and the getters.
	/// </summary>
	float VerticalAxis =0 ;
	float HorizontalAxis =0 ;
	float HBrake= 0f;
	
	/// <summary>
	/// Values stored by SetInput; Update copies them, then resets them to 0, 0 and 1.
	/// </summary>
	float VerticalAxisFromControler = 0f;
	float HorizontalAxisFromControler = 0f;
	float HBrakeFromControler= 1f;
	
	//---Gear box variables--
	public bool IsAutGearBox = true;
	/// <summary>
	/// Indexed by CurrentGear; it needs at least one entry, and index 0 is also the reverse gear.
	/// </summary>
	public float[] GearRatio ;
	public int CurrentGear =0;
	/// <summary>
	/// Both manual and automatic shifts wait until TimeGearChangeDT seconds have passed since this
	/// time.
	/// </summary>
	public float TimeLastGearChange = 0.0f;
	public float TimeGearChangeDT = 1.0f;
	/// <summary>
	/// Indexed by CurrentGear in ShiftGears, so it needs as many entries as GearRatio.
	/// </summary>
	public float[] EngineRPMShiftUp; 
	//--------------
	public float EngineRPM;
	public float WheelsRPM;
	public float CurrentStiffnessFront;
	public float CurrentStiffnessBack;
	public float CurrentVelocityKMH;
	public float driftangle = 0.0f;
	public float driftspeed = 0.0f;
	public float drifttimestart = 0.0f;
	
	/// <summary>
	/// Each starts at 1, gains 0.3 per step while its wheel is airborne, loses 0.1 per step while
	/// grounded, and is clamped to [1, max_wheel_load]; five airborne steps give 2.5, dividing that
	/// wheel's torque by 2.5, and fifteen grounded steps bring it back to 1.
	/// </summary>
	public float LoadBackLeftWheel= 1,LoadFrontLeftWheel = 1,LoadBackRightWheel = 1,LoadFrontRightWheel = 1;
	
	private UnityEngine.NetworkView pNetworkViewcomp;
	
	/// <summary>
	/// Pose taken at the start of each FixedUpdate, before forces act; ManageFreeze restores it to
	/// hold the car still.
	/// </summary>
	public Vector3 rigid_previous_pos = Vector3.zero;
	public Quaternion rigid_previous_rot = new Quaternion();

	//--------------
	
	Material MatDirt = null;
	/// <summary>
	/// Only grows, by speed above 30 km/h, capped at 1; it is written to the alpha of the dirt
	/// material's colour.
	/// </summary>
	float MatDirtIntensity = 0.0f;
	
	void Start () 
	{
		//Find the GAME OBJECT
		gameevents_obj = GameObject.Find("/Game");	
		if(!gameevents_obj)
			print("**TouchedObjectScript()** =>ERROR  object '/GAME' not Found");
		
		// Read before any offset is applied, so the offset added each step is relative to the
		// physics-computed centre.
		OriginalCenterOfMass = rigidbody.centerOfMass;
		rigid_previous_pos = Vector3.zero;
		// Until the first FixedUpdate stores a real pose, the first speed reading is measured from
		// the world origin.
		rigid_previous_rot = Quaternion.identity;
		
		// Requires a child named "aero"; Find returns null otherwise and reading gameObject from
		// it throws.
		aero_obj = transform.Find("aero").gameObject;
		 
		
		CurrentVelocityKMH = 0.0f;
		CurrentGear = 0;
		TimeLastGearChange = 0;
		
		//Car Audio Engine
		if (caraudioPrefab)
        {
            caraudio = Instantiate(caraudioPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            caraudio.transform.position = Vector3.zero;
            caraudio.transform.rotation = Quaternion.identity;
            // Parented under the car so the audio object sits in its hierarchy.
            caraudio.transform.parent = transform;
        }

		//check if we can access to  dirt Material
		Transform traDirt = transform.Find("BODY/Mesh");
		
		if(traDirt)
		{
			MeshRenderer MeshRenderer_comp = traDirt.GetComponent<MeshRenderer>();
			
			if(MeshRenderer_comp)
			{
				if(MeshRenderer_comp.materials.Length > 1)
				{
					MatDirt = MeshRenderer_comp.materials[1];
				}
			}
		}
	}

    void _SetIAControler(bool yesno_in)
    {
        // Looks the component up by type name and toggles it, logging a warning when it is absent.
        VehicleControlIA component = GetComponent("VehicleControlIA") as VehicleControlIA;
        if (component != null)
            component.enabled = yesno_in;
        else Debug.LogWarning("SetIAControler() => VehicleControlIA Component not found");
    }

	void _SetKeyboardControler (bool yesno_in){
		VehicleControlKeyboard component = GetComponent("VehicleControlKeyboard") as VehicleControlKeyboard;
		if(component != null)
			component.enabled = yesno_in;
		else Debug.LogWarning("SetKeyboardControler() => VehicleControlKeyboard Component not found");
	}

	void _SetNetworkControler (bool yesno_in){
		VehicleControlNetwork component = GetComponent("VehicleControlNetwork") as VehicleControlNetwork;
		if(component != null)
			component.enabled = yesno_in;
		else Debug.LogWarning("SetNetworkControler() => VehicleControlNetwork Component not found");
	}
	
    /// <summary>
    /// Each of the three start modes leaves the network controller enabled and toggles only the
    /// other two.
    /// </summary>
    public void StartAsIACar()
    {
        _SetIAControler(true);
        _SetKeyboardControler(false);
        _SetNetworkControler(true);
    }

    public void StartAsNetworkCar()
    {
        _SetIAControler(false);
        _SetKeyboardControler(false);
        _SetNetworkControler(true);
    }

	public void StartAsKeyboardCar(){
		_SetIAControler (false);
		_SetKeyboardControler (true);
		_SetNetworkControler (true);
	}

	/*-----------------------------------------------------------------------*/
	/*----FixedUpdate()-------------------------------------------------*/
	/*-----------------------------------------------------------------------*/
	void FixedUpdate () 
	{
		// Speed comes from position change over the step, e.g. 0.5 m in 0.02 s is 25 m/s, which
		// the 3.6 factor turns into 90 km/h.
		float distPerFrame = (rigidbody.transform.position - rigid_previous_pos).magnitude;
		CurrentVelocityKMH = distPerFrame / Time.deltaTime * 3.6f;//m.s-1 => km.h-1
		
		rigid_previous_pos = rigidbody.transform.position;
		rigid_previous_rot = rigidbody.transform.rotation;
		
		// Reassigned from the stored original each step rather than incremented.
		rigidbody.centerOfMass = OriginalCenterOfMass + CenterOfMassOffset;
		//---------CONTROL THE STEERING WHEEL
		FrontLeftWheel.steerAngle = MaxSteerAngle * HorizontalAxis;
		FrontRightWheel.steerAngle = MaxSteerAngle * HorizontalAxis;
		
		//-------SIMULATE DRAG
		rigidbody.drag = rigidbody.velocity.magnitude/ 130 + 0.015f;
		
		//https://en.wikipedia.org/wiki/Drag_(physics)#The_drag_equation
		//Drag =  1/2 * p * Speed²  * CrossSection * Cd; => p*S*Cd = 0.1  -> Cd = 0.1 /p*S
		//p = Density of the air ~1.29 k/m³
		//S = Cross section or Frontal Area (in meter²) // peut se calculer
		//Cd = Drag coefficient  // peut se mesurer
		float S = 2.2f; //Frontal Area (in meter²) = 2,2 m² en moyenne en ville - autoroute
		float p = 1.29f;//Density of the air ~1.29 k/m³
		float Cd = m_Cdrag; //Drag coefficient
		
		float VelocityMax = 30f * Cd;
		
		float Drag = 0.5f * Cd * S * p *  rigidbody.velocity.magnitude;
		rigidbody.drag = Drag;
		
		//-------CAR MECANICS (RPM, GearBox, Acceleration...)
		int numWheels = 0; 
		// Only grounded rear wheels count; if neither is grounded WheelsRPM stays 0 and EngineRPM
		// ends at MinEngineRPM.
		WheelsRPM = 0;
		if(BackLeftWheel.isGrounded)
		{	  
			WheelsRPM += BackLeftWheel.rpm;
			numWheels++;
		}
		if(BackRightWheel.isGrounded)
		{   
			WheelsRPM += BackRightWheel.rpm;
			numWheels++; 
		}
		
		if(numWheels > 0) WheelsRPM = WheelsRPM/numWheels;
		// E.g. rear wheels at 100 and 120 rpm with ratio 4 give 440, which the clamp below raises
		// to 700; negative rpm when reversing also clamps to the minimum.
		EngineRPM = WheelsRPM * GearRatio[CurrentGear]; // Adjust the EngineRPM with the real speed of the wheels and the current gear ratio-
		
		if(EngineRPM > MaxEngineRPM) EngineRPM = MaxEngineRPM;
		if(EngineRPM < MinEngineRPM) EngineRPM = MinEngineRPM;
		
		// Order matters: the handbrake overwrites the rear brake torque set for acceleration, and
		// ManageFreeze, run later, overwrites both.
		ManageAcceleration1();
		ManageHandBreak1();
		ManageNotGroundedWheels();
		
		ManageWheelGrip();
		// Pitch is 1 plus the RPM fraction, e.g. 3000 of 6000 gives 1.5, capped at 2.
		GetComponent<AudioSource>().pitch = Mathf.Abs(EngineRPM / MaxEngineRPM ) + 1;
		if(GetComponent<AudioSource>().pitch > 2.0f)
			GetComponent<AudioSource>().pitch = 2.0f;
		
		ManageFreeze();
		ManageDirt();
	}
	
	/*-----------------------------------------------------------------------*/
	/*---ManageNotGroundedWheels()---------------------------------------*/
	/*-----------------------------------------------------------------------*/
	void ManageNotGroundedWheels()
	{
        Vector3 vForce = new Vector3();
		// Scaled by the step time and applied at each airborne wheel's position, so up to four
		// pushes land on the body in one step.
		vForce = forceOnNotGroundedWheels * Time.deltaTime;
		if(!BackLeftWheel.isGrounded)
		{
			rigidbody.AddForceAtPosition(vForce, BackLeftWheel.transform.position);
		}
		if(!BackRightWheel.isGrounded)
		{
			rigidbody.AddForceAtPosition(vForce, BackRightWheel.transform.position);
		}
		if(!FrontRightWheel.isGrounded)
		{
			rigidbody.AddForceAtPosition(vForce, FrontRightWheel.transform.position);
		}
		if(!FrontLeftWheel.isGrounded)
		{
			rigidbody.AddForceAtPosition(vForce, FrontLeftWheel.transform.position);
		}
	}
	
	/*-----------------------------------------------------------------------*/
	/*---ManageDirt()---------------------------------------*/
	/*-----------------------------------------------------------------------*/
	void ManageDirt()
	{
		// Without a second material there is nothing to fade.
		if(!MatDirt)return;
		float carspeed = rigidbody.velocity.magnitude * 3.6f;
		
		// Above 30 km/h each step adds speed / 100000, so at 100 km/h intensity grows by 0.001 per
		// step and reaches 1 after 1000 steps.
		if(carspeed > 30)
		{
			MatDirtIntensity += carspeed / 100000;
			if(MatDirtIntensity > 1) MatDirtIntensity = 1;
		}
		Color matcolor = MatDirt.GetColor("_Color");
		matcolor.a = MatDirtIntensity;
		MatDirt.SetColor("_Color", matcolor);
	}
	
	/*-----------------------------------------------------------------------*/
	/*---ManageFreeze()-------------------------------------------------*/
	/*-----------------------------------------------------------------------*/
	void ManageFreeze()
	{
		// A kinematic body ignores forces and pose writes here, so freeze handling is skipped.
		if(rigidbody.isKinematic) return;
		
		if(bforcebreak)
		{
			Vector3 vForce = new Vector3();
			vForce = -rigidbody.velocity;
			vForce.y = 0; 
            // Horizontal force opposing the current velocity, 30 times its size; vertical motion
            // is left to gravity.
            vForce *= 30;    
			rigidbody.AddForce(vForce, ForceMode.Force);
			
			BackLeftWheel.brakeTorque = 0.001f;
			BackRightWheel.brakeTorque = 0.001f;
			
			BackLeftWheel.motorTorque = 0f;
			BackRightWheel.motorTorque = 0f;
			
			// Keeps the handbrake engaged in later steps even if no input arrives.
			HBrake = 1f;
		}
		
		// Fires when frozen, or when there is no throttle and speed is under 1.5 m/s, holding the
		// car at rest instead of letting it creep.
		if(bfreeze || ((VerticalAxis == 0) && rigidbody.velocity.magnitude < 1.5))
		{
			Vector3 vForce = new Vector3();
			vForce = -rigidbody.velocity;
			vForce.y = 0; 
			vForce *= 300;    
			// vForce was computed from the velocity before this reset, so the force still opposes
			// the pre-reset motion.
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;			
			rigidbody.AddForce(vForce, ForceMode.Acceleration);
			
			// Restores the pose stored at the start of this step, undoing any drift since then.
			rigidbody.position = rigid_previous_pos;
			rigidbody.rotation = rigid_previous_rot;
			
			
			// Replaces the handbrake and engine-brake torques set earlier in the step with a
			// near-zero value.
			BackLeftWheel.brakeTorque = 0.001f;
			BackRightWheel.brakeTorque = 0.001f;
			
			BackLeftWheel.motorTorque = 0f;
			BackRightWheel.motorTorque = 0f;
		}
	}
	
	/// <summary>
	/// Must be called every frame before Update reads it; otherwise Update sees the reset values
	/// and applies a full handbrake.
	/// </summary>
	public void SetInput( float VerticalAxis_in, float HorizontalAxis_in, float HBrake_in)
	{
		if(bforcebreak)
		{
			VerticalAxisFromControler = 0;
			HorizontalAxisFromControler = 0;
			HBrakeFromControler = 1;
		}
		else
		{
			VerticalAxisFromControler = VerticalAxis_in;
			HorizontalAxisFromControler = HorizontalAxis_in;
			HBrakeFromControler = HBrake_in;
		}
	}
	
	/// <summary>
	/// Returns the steering value latched by the last Update, not the raw controller input.
	/// </summary>
	public float GetHAxis()
	{
		return HorizontalAxis;
	}
	
	public float GetVAxis()
	{
		return VerticalAxis;
	}
	
	public float GetHBrake()
	{
		return HBrake;
	}

	/*--------*/
	/*--------*/
	void Update () 
	{
		//-------MOTOR CONTROL
		FrontLeftWheel.brakeTorque = 0f;
		FrontRightWheel.brakeTorque = 0f;
		
		BackLeftWheel.brakeTorque = 0f;
		BackRightWheel.brakeTorque = 0f;
		
		VerticalAxis = 0.0f;
		HorizontalAxis = 0.0f;
		
		// Controller values pass through only when the car is neither frozen nor input-disabled.
		if(bfreeze == false && binputs == true)
		{
			VerticalAxis = VerticalAxisFromControler;
			HorizontalAxis = HorizontalAxisFromControler;
			HBrake = HBrakeFromControler;
			
			// Space forces a full handbrake whatever the controller sent.
			if(Input.GetKey(KeyCode.Space)) //BRAKE FOR DEBUG
				HBrake = 1;
		 
			// Reverse throttle is capped at -0.3, which also limits the braking-as-reverse torque
			// to 30% of BrakeTorque.
			if(VerticalAxis < -0.3f)
            	VerticalAxis = -0.3f;
			
		}
		else
		{
			// Here the handbrake is released, unlike a missing SetInput call, which leaves it at
			// 1.
			VerticalAxis = 0.0f;
			HorizontalAxis = 0.0f;
			HBrake = 0.0f;
		}
		
		ManageGearBox1();
		
		//Move AEROS
		aero_obj.GetComponent<AudioSource>().volume = Mathf.Lerp (0.0f, 0.5f, CurrentVelocityKMH / 150.0f);
		
		if(caraudio)
		{
			
			VehicleAudio comp = caraudio.GetComponent<VehicleAudio>();			
			if(comp)
			{
				comp.SetParams (transform.position, EngineRPM, MaxEngineRPM, CurrentGear, VerticalAxis);				
			}
		}
		
		// The reset makes each frame's input one-shot, so a controller that stops calling SetInput
		// leaves the car with the handbrake on.
		VerticalAxisFromControler = 0f;
		HorizontalAxisFromControler = 0f;
		HBrakeFromControler = 1f;
	}
	
	/*-----------------------------------------------------------------------*/
	/*---ManageGearBox1()---------------------------------------*/
	/*-----------------------------------------------------------------------*/
	void ManageGearBox1()
	{
		// Automatic mode delegates to ShiftGears; manual mode reads the shift buttons after the
		// cooldown.
		if(IsAutGearBox)
		{
			ShiftGears();
		}
		else
		{		
			if( TimeLastGearChange + TimeGearChangeDT < Time.time )
			{					
				bool isShiftUp = Input.GetButton("Fire3") || Input.GetKey("f");
				bool isShiftDown = Input.GetButton("Fire2") || Input.GetKey("d");						
					
				// Pressing up and down in the same frame shifts up and then back down, leaving the
				// gear unchanged but restarting the cooldown.
				if(isShiftUp == true && CurrentGear < GearRatio.Length-1)
				{
					TimeLastGearChange = Time.time;
					CurrentGear++;
				}	
				
				if(isShiftDown == true && CurrentGear > 0)
				{	
					TimeLastGearChange = Time.time;
					CurrentGear--;
				}
			}
		}
		
		// Toggled on key release, so holding G switches the mode only once.
		if(Input.GetKeyUp("g") )
		{
			IsAutGearBox = !IsAutGearBox;
		}		
		
	} 
	/*-----------------------------------------------------------------------*/
	/*---GetVelocityVector()------------------------------------------------------*/
	/*-----------------------------------------------------------------------*/
	public Vector3 GetVelocityVector()
	{
		// Returns the Rigidbody velocity in world space, in m/s.
		return rigidbody.velocity;
	}
	
	public Vector3 GetForwardVector()
	{
		return rigidbody.transform.forward;
	}
 
	/*-----------------------------------------------------------------------*/
	/*--ManageAcceleration()-------------------------------------------------*/
	/*-----------------------------------------------------------------------*/
	void ManageAcceleration1()
	{		
		bool bFourWheelDrive = false;
		// Each axle gets full torque unless both drive flags are set.
		float FrontWheelSplit = 1.0f;
		float BackWheelSplit = 1.0f;
		
		if(IsFrontWheelDrive && IsBackWheelDrive)
		{
			bFourWheelDrive = true;
		}
		
		if(bFourWheelDrive)
		{
			FrontWheelSplit = FourWheel_FrontTorqueSplit;	
			BackWheelSplit = FourWheel_BackTorqueSplit;	
		}
		
		// The grounded state of each wheel feeds the load divisor, which cuts torque to a wheel
		// for a while after it has been airborne.
		if(!BackLeftWheel.isGrounded)
			LoadBackLeftWheel += 0.3f;
		else
			LoadBackLeftWheel -= 0.1f;
		
		if(!BackRightWheel.isGrounded)
			LoadBackRightWheel += 0.3f;
		else
			LoadBackRightWheel -= 0.1f;
		
		if(!FrontRightWheel.isGrounded)
			LoadFrontRightWheel += 0.3f;
		else
			LoadFrontRightWheel -= 0.1f;
		
		if(!FrontLeftWheel.isGrounded)
			LoadFrontLeftWheel += 0.3f;
		else
			LoadFrontLeftWheel -= 0.1f;
		
		if(LoadBackLeftWheel < 1)LoadBackLeftWheel = 1;
		if(LoadBackRightWheel < 1)LoadBackRightWheel = 1;
		if(LoadFrontLeftWheel < 1)LoadFrontLeftWheel = 1;
		if(LoadFrontRightWheel < 1)LoadFrontRightWheel = 1;
		
		if(LoadBackLeftWheel > max_wheel_load )LoadBackLeftWheel = max_wheel_load;
		if(LoadBackRightWheel > max_wheel_load )LoadBackRightWheel = max_wheel_load;
		if(LoadFrontLeftWheel > max_wheel_load )LoadFrontLeftWheel = max_wheel_load;
		if(LoadFrontRightWheel > max_wheel_load )LoadFrontRightWheel = max_wheel_load;
		
		// One curve value per step is shared by all driven wheels.
		float acceptableTorque = TqCurve.Evaluate(EngineRPM);			
		
		//---Front Wheel====================================Front
		if(IsFrontWheelDrive)
		{
			// With no throttle, or during a forced brake, the driven wheels are held by brake
			// torque proportional to the gear ratio.
			if(VerticalAxis == 0 || bforcebreak) //for keep avoid declin
			{
				FrontLeftWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * FrontWheelSplit;
				FrontRightWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * FrontWheelSplit;
			}
			else if(VerticalAxis > 0)  //driving forward.// dans ce cas VerticalAxis > 0
			{
				// E.g. EngineTorque 600, curve value c, ratio r, full throttle, split 0.6 and load
				// 2 give 600 * c * r * 0.6 / 2 = 180 * c * r.
				FrontLeftWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * FrontWheelSplit / LoadFrontLeftWheel;
				FrontRightWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * FrontWheelSplit  /LoadFrontRightWheel;
				
				FrontLeftWheel.brakeTorque = 0;
				FrontRightWheel.brakeTorque = 0;
			}
			else //backward . //dans ce cas VerticalAxis < 0
			{
				// In a forward gear, negative throttle brakes by applying negative motor torque
				// sized by BrakeTorque, not by the gear.
				if(CurrentGear > 0) // we are going forward and push back to break			
				{
					FrontLeftWheel.motorTorque = BrakeTorque * VerticalAxis * FrontWheelSplit / LoadFrontLeftWheel;
					FrontRightWheel.motorTorque = BrakeTorque * VerticalAxis * FrontWheelSplit / LoadFrontRightWheel;
					
					FrontLeftWheel.brakeTorque = 0;
					FrontRightWheel.brakeTorque = 0;
				}
				else
				{
					// In gear 0, negative throttle drives in reverse through the engine formula
					// with GearRatio[0].
					FrontLeftWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * FrontWheelSplit / LoadFrontLeftWheel;
					FrontRightWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * FrontWheelSplit  /LoadFrontRightWheel;
					
					FrontLeftWheel.brakeTorque = 0;
					FrontRightWheel.brakeTorque = 0;
				}
				
			}
		}
		
		//---Back wheel==========================Back
		if(IsBackWheelDrive)
		{
			// Same rules for the rear axle with its own split; ManageHandBreak1 and ManageFreeze
			// may later replace these brake torques.
			if(VerticalAxis == 0 || bforcebreak) //for keep avoid declin
			{
				BackLeftWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * BackWheelSplit;
				BackRightWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * BackWheelSplit;
			}
			else if(VerticalAxis > 0)  //driving forward.// dans ce cas VerticalAxis > 0
			{
				BackLeftWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * BackWheelSplit / LoadBackLeftWheel;
				BackRightWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * BackWheelSplit  /LoadBackRightWheel;
				
				BackLeftWheel.brakeTorque = 0;
				BackRightWheel.brakeTorque = 0;
			}
			else //backward . //dans ce cas VerticalAxis < 0
			{
				if(CurrentGear > 0) // we are going forward and push back to break			
				{
					BackLeftWheel.motorTorque = BrakeTorque * VerticalAxis * BackWheelSplit / LoadBackLeftWheel;
					BackRightWheel.motorTorque = BrakeTorque * VerticalAxis * BackWheelSplit / LoadBackRightWheel;
					
					BackLeftWheel.brakeTorque = 0;
					BackRightWheel.brakeTorque = 0;
				}
				else
				{
					BackLeftWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * BackWheelSplit / LoadBackLeftWheel;
					BackRightWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * BackWheelSplit  /LoadBackRightWheel;
					
					BackLeftWheel.brakeTorque = 0;
					BackRightWheel.brakeTorque = 0;
				}
				
			}	
		}
		
		//---BOOST (in fact just need to push forward)
		if(VerticalAxis > 0.0f)
		{
			Vector3 vForce = new Vector3();
			// E.g. BoostForce 5 at full throttle over a 0.02 s step gives a 0.1 force along the
			// car's forward direction.
			vForce = transform.forward * (BoostForce*VerticalAxis * Time.deltaTime);
			rigidbody.AddForceAtPosition(vForce, transform.position+CenterOfMassOffset, ForceMode.Force);
		}
	}
	
	//============================
	// void ManageHandBreak1()
	//============================ 
	void ManageHandBreak1()
	{			
		// A forced brake always engages the handbrake here.
		if(bforcebreak)
			HBrake = 1;
		
		// Any positive HBrake sets both rear brakes to HBrakeTorque, replacing the acceleration
		// step's values; front wheels are untouched.
		if(HBrake > 0)
		{
			BackLeftWheel.brakeTorque = HBrakeTorque;
			BackRightWheel.brakeTorque = HBrakeTorque;
		}
	}
	
	//============================
	// ShiftGears()
	//============================
	void ShiftGears()
	{
		// Returns while still inside the cooldown after the last shift.
		if( TimeLastGearChange + TimeGearChangeDT > Time.time )
		{
			return; //not enough time pass
		}
		
		
		// Upshifts only under more than half throttle and above this gear's threshold, never past
		// the last ratio.
		if( VerticalAxis > 0.5 && EngineRPM > EngineRPMShiftUp[CurrentGear]) 
		{
			if(CurrentGear < GearRatio.Length-1)
			{   
				CurrentGear++;
				TimeLastGearChange = Time.time;
			}
		} 
		else if (EngineRPM < EngineRPMShiftDown && CurrentGear >0 ) 
		{
			CurrentGear--;
			TimeLastGearChange = Time.time;
		}
		
	}

	//============================
	// ManageWheelGrip()
	//============================
	void ManageWheelGrip()
	{
		//WheelFrictionCurve
		//forward friction: the grip force against the direction of the wheel (ex: braking or accelerating)
		//sideway friction: the grip force sideway (ex: turning)
		//asymptoteSlip
		//asymptoteValue
		//extremumSlip
		//extremumValue
		//stiffness : A multiplier adjusting the amount of friction. 
		//			  If this is zero, the wheel will not have any control 
		//			  and if this is very large then the wheel will be able to create a lot of forward or lateral friction.
		
		if(rigidbody.velocity.sqrMagnitude < LengthGripForceProgressionFront)
		{
			// Stiffness = High + Low * (1 - v²/L): with Low 0.01, High 0.004 and L 400, 10 m/s
			// gives 0.004 + 0.01 * 0.75 = 0.0115, and at 20 m/s it meets the High value of the
			// else branch.
			CurrentStiffnessFront = HighSpeedGripStiffnessFront+(LowSpeedGripStiffnessFront-LowSpeedGripStiffnessFront*rigidbody.velocity.sqrMagnitude/LengthGripForceProgressionFront);
		}
		else
		{
			CurrentStiffnessFront = HighSpeedGripStiffnessFront;
		}
		
		if(rigidbody.velocity.sqrMagnitude < LengthGripForceProgressionBack)
		{
			CurrentStiffnessBack = HighSpeedGripStiffnessBack+(LowSpeedGripStiffnessBack-LowSpeedGripStiffnessBack*rigidbody.velocity.sqrMagnitude/LengthGripForceProgressionBack);
		}
		else
		{
			CurrentStiffnessBack = HighSpeedGripStiffnessBack;
		}

		// WheelFrictionCurve is a struct, so each curve is copied, changed and assigned back for
		// the change to reach the wheel.
		WheelFrictionCurve _sidewaysFriction;
		_sidewaysFriction = FrontLeftWheel.sidewaysFriction;
		_sidewaysFriction.stiffness = CurrentStiffnessFront;
		FrontLeftWheel.sidewaysFriction = _sidewaysFriction;
		
		_sidewaysFriction = FrontRightWheel.sidewaysFriction;
		_sidewaysFriction.stiffness = CurrentStiffnessFront;
		FrontRightWheel.sidewaysFriction = _sidewaysFriction;
		
		_sidewaysFriction = BackLeftWheel.sidewaysFriction;
		_sidewaysFriction.stiffness = CurrentStiffnessBack;
		BackLeftWheel.sidewaysFriction = _sidewaysFriction;
		
		_sidewaysFriction = BackRightWheel.sidewaysFriction;
		_sidewaysFriction.stiffness = CurrentStiffnessBack;
		BackRightWheel.sidewaysFriction = _sidewaysFriction;
		
			
		
		WheelFrictionCurve _forwardFriction;

		// The stiffness fields are reused for the forward curves, so after this method they hold
		// the forward values.
		if(rigidbody.velocity.sqrMagnitude < LengthGripForceProgressionFront)
		{
			CurrentStiffnessFront = HighSpeedGripStiffnessFrontForward+(LowSpeedGripStiffnessFrontForward-LowSpeedGripStiffnessFrontForward*rigidbody.velocity.sqrMagnitude/LengthGripForceProgressionFront);
		}
		else
		{
			CurrentStiffnessFront = HighSpeedGripStiffnessFrontForward;
		}
		
		if(rigidbody.velocity.sqrMagnitude < LengthGripForceProgressionBack)
		{
			CurrentStiffnessBack = HighSpeedGripStiffnessBackForward+(LowSpeedGripStiffnessBackForward-LowSpeedGripStiffnessBackForward*rigidbody.velocity.sqrMagnitude/LengthGripForceProgressionBack);
		}
		else
		{
			CurrentStiffnessBack = HighSpeedGripStiffnessBackForward;
		}

		_forwardFriction = FrontLeftWheel.forwardFriction;
		_forwardFriction.stiffness = CurrentStiffnessFront;
		FrontLeftWheel.forwardFriction = _forwardFriction;
		
		_forwardFriction = FrontRightWheel.forwardFriction;
		_forwardFriction.stiffness = CurrentStiffnessFront;
		FrontRightWheel.forwardFriction = _forwardFriction;
		
		_forwardFriction = BackLeftWheel.forwardFriction;
		_forwardFriction.stiffness = CurrentStiffnessBack;
		BackLeftWheel.forwardFriction = _forwardFriction;
		
		_forwardFriction = BackRightWheel.forwardFriction;
		_forwardFriction.stiffness = CurrentStiffnessBack;
		BackRightWheel.forwardFriction = _forwardFriction;
	}
	
	/***********************************
	 * OnGUI() 
	 ***********************************/
	bool bguivar_init = false;
	public bool bShowgui  = false;
	public float LowSpeedGripStiffnessBack_value;
	public float HighSpeedGripStiffnessBack_value;
	public float LowSpeedGripStiffnessFront_value;
	public float HighSpeedGripStiffnessFront_value;
	public float LowSpeedGripStiffnessBackForward_value;
	public float HighSpeedGripStiffnessBackForward_value;
	public float LowSpeedGripStiffnessFrontForward_value;
	public float HighSpeedGripStiffnessFrontForward_value;
	
	void OnGUI()
	{
		// Runs once, on the first OnGUI call even when the panel is hidden, seeding the sliders
		// from the current fields.
		if(!bguivar_init)
		{
			LowSpeedGripStiffnessBack_value = LowSpeedGripStiffnessBack;
			HighSpeedGripStiffnessBack_value = HighSpeedGripStiffnessBack;
			LowSpeedGripStiffnessFront_value = LowSpeedGripStiffnessFront;
			HighSpeedGripStiffnessFront_value = HighSpeedGripStiffnessFront;
			LowSpeedGripStiffnessBackForward_value = LowSpeedGripStiffnessBackForward;
			HighSpeedGripStiffnessBackForward_value = HighSpeedGripStiffnessBackForward;
			LowSpeedGripStiffnessFrontForward_value = LowSpeedGripStiffnessFrontForward;
			HighSpeedGripStiffnessFrontForward_value = HighSpeedGripStiffnessFrontForward;
			bguivar_init = true;
		}
		
		// Rows are laid out downward in 20-pixel steps.
		int iCurY = 10;
		
		if(bShowgui)
		{	
			//debug Gui
			GUI.BeginGroup(new Rect(0,0,800,400));
			
			string stext = string.Empty;
			
			stext = "";
			stext += EngineTorque;
			GUI.Label(new Rect(10,iCurY,250,20),"EngineTorque(N/m)"); 
			// The field is rebuilt from EngineTorque each call, so text that fails to parse is
			// discarded and the old value shown again.
			stext = GUI.TextField(new Rect(250,iCurY,250,20), stext );
			float torque;
			if(float.TryParse(stext, out torque)) EngineTorque = torque;
			iCurY = iCurY+20;
			
			GUI.Label(new Rect(10,iCurY,250,20),"----------------Sideways Frictions----------------");
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"(BackWheels):");
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),	"LowSpeedGrip="+LowSpeedGripStiffnessBack_value); 
			// Each slider ranges from 0.0001 to 0.2 and changes only the staged value.
			LowSpeedGripStiffnessBack_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), LowSpeedGripStiffnessBack_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"HighSpeedGrip="+HighSpeedGripStiffnessBack_value); 
			HighSpeedGripStiffnessBack_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), HighSpeedGripStiffnessBack_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;		
			GUI.Label(new Rect(10,iCurY,250,20),"(FrontWheels):");
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"LowSpeedGrip="+LowSpeedGripStiffnessFront_value); 
			LowSpeedGripStiffnessFront_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), LowSpeedGripStiffnessFront_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"HighSpeedGrip="+HighSpeedGripStiffnessFront_value); 
			HighSpeedGripStiffnessFront_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), HighSpeedGripStiffnessFront_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;
			
			GUI.Label(new Rect(10,iCurY,250,20),"----------------Forward Frictions----------------");
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"(BackWheels):");
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),	"LowSpeedGrip="+LowSpeedGripStiffnessBackForward_value); 
			LowSpeedGripStiffnessBackForward_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), LowSpeedGripStiffnessBackForward_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"HighSpeedGrip="+HighSpeedGripStiffnessBackForward_value); 
			HighSpeedGripStiffnessBackForward_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), HighSpeedGripStiffnessBackForward_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;		
			GUI.Label(new Rect(10,iCurY,250,20),"(FrontWheels):");
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"LowSpeedGrip="+LowSpeedGripStiffnessFrontForward_value); 
			LowSpeedGripStiffnessFrontForward_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), LowSpeedGripStiffnessFrontForward_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;
			GUI.Label(new Rect(10,iCurY,250,20),"HighSpeedGrip="+HighSpeedGripStiffnessFrontForward_value); 
			HighSpeedGripStiffnessFrontForward_value = GUI.HorizontalSlider( new Rect(250,iCurY,400,20), HighSpeedGripStiffnessFrontForward_value, 0.0001f, 0.2f);
			iCurY = iCurY+20;
			
			
			// Copies all eight staged values at once; ManageWheelGrip uses them from the next
			// physics step.
			if(GUI.Button(new Rect(10,iCurY,250,20),"Update"))
			{
				LowSpeedGripStiffnessBack = LowSpeedGripStiffnessBack_value;
				HighSpeedGripStiffnessBack = HighSpeedGripStiffnessBack_value;
				LowSpeedGripStiffnessFront = LowSpeedGripStiffnessFront_value;
				HighSpeedGripStiffnessFront = HighSpeedGripStiffnessFront_value;
				LowSpeedGripStiffnessBackForward = LowSpeedGripStiffnessBackForward_value;
				HighSpeedGripStiffnessBackForward = HighSpeedGripStiffnessBackForward_value;
				LowSpeedGripStiffnessFrontForward = LowSpeedGripStiffnessFrontForward_value;
				HighSpeedGripStiffnessFrontForward = HighSpeedGripStiffnessFrontForward_value;
			}
			
			
			GUI.EndGroup();
		}
	}
}
