/*
 * Drives a player car with Unity wheel colliders, splitting work between the frame loop and the
 * physics loop. Update reads driver input into VerticalAxis, HorizontalAxis and HBrake, resets
 * every wheel's brake torque, runs the gearbox and drift detection, and forwards speed and RPM to
 * a GameplayEvents component and the car audio object. FixedUpdate turns those inputs into
 * steering, drag, engine RPM from the rear wheels, motor and brake torque, handbrake,
 * speed-dependent tyre grip and an optional pose freeze, in that order. OnGUI offers live tuning
 * of engine torque and grip stiffness.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class OLD_PlayerCar_Script : MonoBehaviour
{
    /// <summary>
    /// When true, Update ignores input and ManageFreeze pins the car every physics step regardless
    /// of speed.
    /// </summary>
    public bool bfreeze;
    /// <summary>
    /// Forces engine braking in ManageAcceleration1 and the rear handbrake in ManageHandBreak1 even
    /// while throttle is held.
    /// </summary>
    public bool bforcebreak;
    /// <summary>
    /// Pose captured at the start of each FixedUpdate; ManageFreeze writes it back to hold the car
    /// in place.
    /// </summary>
    public Vector3 rigid_previous_pos = new Vector3();
    public Quaternion rigid_previous_rot = new Quaternion();
    /// <summary>
    /// Cleared to ignore player input; Update then leaves all three axes at zero.
    /// </summary>
    public bool binputs = true;
    public WheelCollider FrontLeftWheel;
    public WheelCollider FrontRightWheel;
    public WheelCollider BackLeftWheel;
    public WheelCollider BackRightWheel;
    /// <summary>
    /// Looked up by component type name in Start, which logs whether all four were found.
    /// </summary>
    Component MassFrontLeft;
    Component MassFrontRight;
    Component MassBackLeft;
    Component MassBackRight;
    GameObject gameevents_obj;
    GameObject aero_obj;
    public GameObject caraudioPrefab;
    public GameObject caraudio;
    float VerticalAxis;
    float HorizontalAxis;
    float HBrake;
    /// <summary>
    /// Both flags true selects four-wheel drive with the FourWheel_ split; a single flag gives that
    /// axle the full torque.
    /// </summary>
    public bool IsFrontWheelDrive = true;
    public bool IsBackWheelDrive;
    public float HBrakeTorque = 1000;
    /// <summary>
    /// Indexed by CurrentGear; multiplies wheel rpm into engine RPM and scales both motor and
    /// engine-brake torque.
    /// </summary>
    public float[] GearRatio;
    public int CurrentGear;
    public float TimeLastGearChange;
    /// <summary>
    /// Minimum seconds between gear changes, measured from TimeLastGearChange.
    /// </summary>
    public float TimeGearChangeDT = 1;
    public bool IsAutGearBox = true;
    public float MaxSteerAngle = 30;
    public float EngineTorque = 600;
    public float EngineInertia = 100;
    public float MaxEngineRPM = 6000;
    /// <summary>
    /// Per-gear upshift threshold read at EngineRPMShiftUp[CurrentGear], so it needs an entry for
    /// every gear index the box can reach, including the top one.
    /// </summary>
    public float[] EngineRPMShiftUp;
    public float EngineRPMShiftDown = 1200;
    public float MinEngineRPM = 700;
    public float EngineRPM;
    public float WheelsRPM;
    /// <summary>
    /// Torque multiplier sampled at the current EngineRPM in ManageAcceleration1.
    /// </summary>
    public AnimationCurve TqCurve = AnimationCurve.Linear(0, 0, 700, 10000);
    public float FourWheel_FrontTorqueSplit = 0.6f;
    public float FourWheel_BackTorqueSplit = 0.4f;
    public float LowSpeedGripStiffnessFront = 0.01f;
    public float HighSpeedGripStiffnessFront = 0.004f;
    public float LowSpeedGripStiffnessFrontForward = 0.01f;
    public float HighSpeedGripStiffnessFrontForward = 0.004f;
    /// <summary>
    /// Squared speed in m²/s² at which front grip reaches its high-speed value; 400 corresponds to
    /// 20 m/s.
    /// </summary>
    public float LengthGripForceProgressionFront = 400;
    public float LowSpeedGripStiffnessBack = 0.01f;
    public float HighSpeedGripStiffnessBack = 0.004f;
    public float LowSpeedGripStiffnessBackForward = 0.01f;
    public float HighSpeedGripStiffnessBackForward = 0.004f;
    public float LengthGripForceProgressionBack = 400;
    /// <summary>
    /// Hold the sideways stiffness partway through ManageWheelGrip and the forward stiffness once
    /// it returns.
    /// </summary>
    public float CurrentStiffnessFront;
    public float CurrentStiffnessBack;
    public Vector3 OriginalCenterOfMass;
    public float CurrentVelocityKMH;
    public Vector3 CenterOfMassOffset;
    /// <summary>
    /// Filled by ManageDriftcounter; drifttimestart holds the Time.time a drift began, and 0 means
    /// no drift.
    /// </summary>
    public float driftangle;
    public float driftspeed;
    public float drifttimestart;
    /// <summary>
    /// Upper clamp for the per-wheel load divisors below, whose floor is 1.
    /// </summary>
    public float max_wheel_load = 6;
    public float LoadBackLeftWheel;
    public float LoadFrontLeftWheel;
    public float LoadBackRightWheel;
    public float LoadFrontRightWheel;
    /// <summary>
    /// Set on the first OnGUI call after the slider copies are seeded.
    /// </summary>
    bool bguivar_init;
    public bool bShowgui;
    /// <summary>
    /// Slider copies of the grip tunables; the live values change only when the GUI Update button
    /// is pressed.
    /// </summary>
    public float LowSpeedGripStiffnessBack_value;
    public float HighSpeedGripStiffnessBack_value;
    public float LowSpeedGripStiffnessFront_value;
    public float HighSpeedGripStiffnessFront_value;
    public float LowSpeedGripStiffnessBackForward_value;
    public float HighSpeedGripStiffnessBackForward_value;
    public float LowSpeedGripStiffnessFrontForward_value;
    public float HighSpeedGripStiffnessFrontForward_value;

    public virtual void Start()
    {
        // Root object named Game that carries GameplayEvents; later calls to it are skipped when
        // it is missing.
        gameevents_obj = GameObject.Find("/Game");
        if (!gameevents_obj)
        {
            print("**TouchedObjectScript()** =>ERROR  object '/GAME' not Found");
        }
        // Captured once before any offset is applied; FixedUpdate adds CenterOfMassOffset to it
        // each step, so the 1.5 unit lowering never accumulates.
        OriginalCenterOfMass = rigidbody.centerOfMass;
        CenterOfMassOffset = new Vector3(0, -1.5f, 0);
        rigid_previous_pos = Vector3.zero;
        rigid_previous_rot = Quaternion.identity;
        MassFrontLeft = GetComponent("MasseAvantGauche");
        MassFrontRight = GetComponent("MasseAvantDroite");
        MassBackLeft = GetComponent("MassArriereGauche");
        MassBackRight = GetComponent("MassArriereDroite");
        aero_obj = GameObject.Find("aero");
        if (RuntimeServices.EqualityOperator(MassFrontLeft, null) || RuntimeServices.EqualityOperator(MassFrontRight, null) || RuntimeServices.EqualityOperator(MassBackRight, null) || RuntimeServices.EqualityOperator(MassBackLeft, null)) 
            print(RuntimeServices.op_Addition("**WARNING** One Mass has not been found !!! for Car:", this.name));
        else
            print(RuntimeServices.op_Addition("**INFO** Found Masses for Car:", this.name));
        // Gear 0 is the first GearRatio entry; a TimeLastGearChange of 0 delays the first shift
        // until TimeGearChangeDT seconds of game time have passed.
        CurrentGear = 0;
        TimeLastGearChange = 0;
        // The optional audio prefab is instantiated and parented to the car; Update feeds it
        // through SetParams every frame.
        if (caraudioPrefab)
        {
            caraudio = (GameObject) Instantiate(caraudioPrefab, Vector3.zero, Quaternion.identity);
            caraudio.transform.position = Vector3.zero;
            caraudio.transform.rotation = Quaternion.identity;
            caraudio.transform.parent = this.transform;
        }
    }

    public virtual void FixedUpdate()
    {
        // Snapshot taken before this step's forces, for ManageFreeze at the end.
        rigid_previous_pos = rigidbody.position;
        rigid_previous_rot = rigidbody.rotation;
        rigidbody.centerOfMass = OriginalCenterOfMass + CenterOfMassOffset;
        // Steering is linear in the horizontal axis: full input of 1 gives MaxSteerAngle, 30° by
        // default, and -0.5 gives -15°.
        FrontLeftWheel.steerAngle = MaxSteerAngle * HorizontalAxis;
        FrontRightWheel.steerAngle = MaxSteerAngle * HorizontalAxis;
        rigidbody.drag = rigidbody.velocity.magnitude / 130 + 0.015f;
        var area_constant = 2.2f;
        var density_air_constant = 1.29f;
        var drag_coefficient = 0.0127f;
        // Drag grows linearly with speed: the constants multiply to about 0.018, so 20 m/s gives a
        // drag of about 0.36.
        var drag = 0.5f * area_constant * drag_coefficient * density_air_constant * rigidbody.velocity.magnitude;
        rigidbody.drag = drag;
        int wheelon = 0;
        WheelsRPM = 0;
        // Engine RPM follows the average rpm of the grounded rear wheels; the front wheels are not
        // sampled.
        if (BackLeftWheel.isGrounded)
        {
            WheelsRPM = WheelsRPM + BackLeftWheel.rpm;
            ++wheelon;
        }
        if (BackRightWheel.isGrounded)
        {
            WheelsRPM = WheelsRPM + BackRightWheel.rpm;
            ++wheelon;
        }
        // With no rear wheel grounded WheelsRPM stays 0, so EngineRPM falls to MinEngineRPM after
        // the clamp.
        if (wheelon > 0) WheelsRPM = WheelsRPM/wheelon;
        // Example: rear wheels at 300 and 320 rpm average 310; a ratio of 4 gives 1240, inside the
        // 700..6000 clamp. Reversing gives a negative value, which clamps up to MinEngineRPM.
        EngineRPM = WheelsRPM*GearRatio[CurrentGear];
        if (!(EngineRPM <= MaxEngineRPM)) EngineRPM = MaxEngineRPM;
        if (!(EngineRPM >= MinEngineRPM)) EngineRPM = MinEngineRPM;
        // Order matters: ManageAcceleration1 sets brake torque first and ManageHandBreak1 then
        // overwrites the rear wheels', so the handbrake wins.
        ManageAcceleration1();
        ManageHandBreak1();
        ManageWheelGrip();
        // Pitch maps RPM to 1..2: 700 of 6000 gives about 1.12 and MaxEngineRPM gives 2.
        audio.pitch = Mathf.Abs(EngineRPM/MaxEngineRPM) + 1.0f;
        if (!(audio.pitch <= 2f)) audio.pitch = 2f;
        ManageFreeze();
    }

    public virtual void ManageFreeze()
    {
        // Kinematic bodies are skipped.
        if (rigidbody.isKinematic) return;
        // Without bfreeze the car is pinned only when there is no throttle or reverse input and it
        // moves slower than 1.5 m/s; with bfreeze it is pinned unconditionally.
        if (!bfreeze)
        {
            if (VerticalAxis != 0)
            {
                return;
            }
            if (rigidbody.velocity.magnitude >= 1.5f)
            {
               return;
            }

        }
        // The reversed horizontal velocity, scaled by 300, is queued as an acceleration after the
        // current velocities are zeroed.
        var vel = - rigidbody.velocity;
        vel.y = 0;
        vel = vel * 300.0f;
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero; 
        rigidbody.AddForce(vel, ForceMode.Acceleration);
        // Pose goes back to the snapshot from the start of this FixedUpdate, so any movement is
        // undone each step.
        rigidbody.position = rigid_previous_pos;
        rigidbody.rotation = rigid_previous_rot;
    }

    public virtual void Update()
    {
        // All brake torques are reset each frame; ManageAcceleration1 and ManageHandBreak1 set
        // them again in the next physics step.
        FrontLeftWheel.brakeTorque = 0;
        FrontRightWheel.brakeTorque = 0;
        BackLeftWheel.brakeTorque = 0;
        BackRightWheel.brakeTorque = 0;
        VerticalAxis = 0;
        HorizontalAxis = 0;
        if (!bfreeze && binputs)
        {
            VerticalAxis = Input.GetAxis("Vertical");
            HorizontalAxis = Input.GetAxis("Horizontal");
            // Handbrake comes from Fire1, then Fire2 if Fire1 is idle, and Space forces it to
            // full.
            HBrake = Input.GetAxis("Fire1");
            if (HBrake == 0)
            {
                HBrake = Input.GetAxis("Fire2");
            }
            if (Input.GetKey(KeyCode.Space)) HBrake = 1; 

            // Reverse or brake input is limited to 30 percent, so VerticalAxis stays within
            // -0.3..1.
            if (!(VerticalAxis >= -0.3f)) VerticalAxis = -0.3f;
        }
        else
        {
            VerticalAxis = 0;
            HorizontalAxis = 0;
            HBrake = 0;
        }
        // Gear changes read the EngineRPM computed in the most recent FixedUpdate.
        ManageGearBox1();
        ManageDriftcounter();

        if (gameevents_obj)
        {
            // Calls by method name; the GameplayEvents component must expose SetSpeed and SetRPM
            // taking these argument lists.
            UnityRuntimeServices.Invoke(gameevents_obj.GetComponent("GameplayEvents"), "SetSpeed", new object[] {CurrentVelocityKMH}, typeof (MonoBehaviour));
            UnityRuntimeServices.Invoke(gameevents_obj.GetComponent("GameplayEvents"), "SetRPM", new object[] {EngineRPM, MaxEngineRPM}, typeof (MonoBehaviour));
        }
        // Wind volume rises linearly to 0.5 at 150 km/h and stays there since Lerp clamps its
        // factor; 75 km/h gives 0.25.
        aero_obj.audio.volume = Mathf.Lerp(0, 0.5f, CurrentVelocityKMH / 150);
        if (caraudio) UnityRuntimeServices.Invoke(caraudio.GetComponent(typeof (caraudiomgr)), "SetParams", new object[] {transform.position, EngineRPM, MaxEngineRPM, CurrentGear, VerticalAxis}, typeof (MonoBehaviour));
    }

    public virtual void ManageDriftcounter()
    {
        // Drift state persists only through drifttimestart; prev_drift rebuilds last frame's state
        // from it, and curr_drift starts as drifting until a check fails.
        WheelHit hit = new WheelHit();
        int n_hits = 0;
        int curr_drift = 1;
        int prev_drift = 0;
        if (drifttimestart != 0) prev_drift = 1;
        // At 5 m/s or less no drift is possible and all drift values reset.
        if (!(rigidbody.velocity.magnitude <= 5))
        {
            driftangle = Vector3.Angle(transform.forward, rigidbody.velocity);
            driftspeed = rigidbody.velocity.magnitude;
            // A drift needs the velocity to be more than 20° and less than 90° off the car's
            // forward axis.
            if (!(driftangle <= 20) && !(driftangle >= 90))
            {
                // Every grounded front wheel must be on a collider tagged road; a hit elsewhere,
                // or no front wheel grounded, cancels the drift. The right wheel is skipped once
                // the left has already cancelled it.
                if (FrontLeftWheel.GetGroundHit(out hit))
                {
                    ++n_hits;
                    if (hit.collider.tag != "road") curr_drift = 0;
                }
                if (curr_drift == 1 && FrontRightWheel.GetGroundHit(out hit))
                {
                    ++n_hits;
                    if (hit.collider.tag != "road") curr_drift = 0;
                }
                if (n_hits == 0) curr_drift = 0;
                if (curr_drift == 0) drifttimestart = 0;
                // Example: at 12 m/s and 35° with both front wheels on road after a frame without
                // drift, drifttimestart takes Time.time and OnDriftStart fires once.
                if (prev_drift == 0 && curr_drift == 1)
                {
                    drifttimestart = Time.time;
                    if (gameevents_obj) UnityRuntimeServices.Invoke(gameevents_obj.GetComponent("GameplayEvents"), "OnDriftStart", new object[0], typeof (MonoBehaviour));
                }
            }
            else
                drifttimestart = 0;
        }
        else
        {
            driftangle = 0;
            driftspeed = 0;
            drifttimestart = 0;
        }
        // OnDriftEnd fires only on the frame a drift stops, whichever branch cleared
        // drifttimestart.
        if (drifttimestart == 0 && prev_drift == 1)
        {
            driftangle = 0;
            driftspeed = 0;
            if (gameevents_obj) UnityRuntimeServices.Invoke(gameevents_obj.GetComponent("GameplayEvents"), "OnDriftEnd", new object[0], typeof (MonoBehaviour));
        }
    }

    /// <summary>
    /// Automatic mode delegates to ShiftGears; manual mode reads shift buttons once more than
    /// TimeGearChangeDT seconds have passed since the last change.
    /// </summary>
    public virtual void ManageGearBox1()
    {
        //automatic
        if (IsAutGearBox)
        {
            ShiftGears();
        }
        //manual
        else if (!(TimeLastGearChange + TimeGearChangeDT >= Time.time))
        {
            var isShiftUp = Input.GetButton("Fire3") || Input.GetKey("f");
            // Fire2 is also a handbrake input in Update, so in manual mode it both brakes and
            // shifts down.
            var isShiftDown = Input.GetButton("Fire2") || Input.GetKey("d");
            // Up and down are checked separately: pressing both at once shifts up and then back
            // down, leaving the gear unchanged but restarting the cooldown.
            if (isShiftUp && CurrentGear < GearRatio.Length - 1)
            {
                TimeLastGearChange = Time.time;
                CurrentGear = CurrentGear + 1;
            }
            if (isShiftDown && CurrentGear > 0)
            {
                TimeLastGearChange = Time.time;
                CurrentGear = CurrentGear - 1;
            }
        }
        // Releasing G toggles between automatic and manual in either mode, regardless of the
        // cooldown.
        if (Input.GetKeyUp("g")) IsAutGearBox = !IsAutGearBox;
    }

    public virtual void ManageAcceleration1()
    {
        bool bFourWheelDrive = false;
        float FrontTorqueSplit = 1.0f;
        float BackTorqueSplit = 1.0f;
        // Single-axle drive keeps a split of 1.0 for the driven axle; four-wheel drive divides
        // torque 0.6 front and 0.4 back by default.
        if (IsFrontWheelDrive && IsBackWheelDrive) bFourWheelDrive = true;
        if (bFourWheelDrive)
        {
            FrontTorqueSplit = FourWheel_FrontTorqueSplit;
            BackTorqueSplit = FourWheel_BackTorqueSplit;
        }
        // Each load divisor rises by 0.3 per physics step while its wheel is airborne and falls by
        // 0.1 while grounded, clamped to 1..max_wheel_load. Example: ten airborne steps from 1
        // reach 4, cutting that wheel's motor torque to a quarter, and thirty grounded steps bring
        // it back to 1.
        if (!BackLeftWheel.isGrounded)
            LoadBackLeftWheel = LoadBackLeftWheel + 0.3f;
        else
            LoadBackLeftWheel = LoadBackLeftWheel - 0.1f;
        if (!BackRightWheel.isGrounded)
            LoadBackRightWheel = LoadBackRightWheel + 0.3f;
        else
            LoadBackRightWheel = LoadBackRightWheel - 0.1f;

        if (!FrontRightWheel.isGrounded)
            LoadFrontRightWheel = LoadFrontRightWheel + 0.3f;
        else
            LoadFrontRightWheel = LoadFrontRightWheel - 0.1f;
        if (!FrontLeftWheel.isGrounded)
            LoadFrontLeftWheel = LoadFrontLeftWheel + 0.3f;
        else
            LoadFrontLeftWheel = LoadFrontLeftWheel - 0.1f;
        if (!(LoadBackLeftWheel >= 1.0f)) LoadBackLeftWheel = 1;
        if (!(LoadBackRightWheel >= 1.0f)) LoadBackRightWheel = 1;
        if (!(LoadFrontLeftWheel >= 1.0f)) LoadFrontLeftWheel = 1;
        if (!(LoadFrontRightWheel >= 1.0f)) LoadFrontRightWheel = 1;
        if (!(LoadBackLeftWheel <= max_wheel_load)) LoadBackLeftWheel = max_wheel_load;
        if (!(LoadBackRightWheel <= max_wheel_load)) LoadBackRightWheel = max_wheel_load;
        if (!(LoadFrontLeftWheel <= max_wheel_load)) LoadFrontLeftWheel = max_wheel_load;
        if (!(LoadFrontRightWheel <= max_wheel_load)) LoadFrontRightWheel = max_wheel_load;
        // Shared by both axles and sampled at the RPM clamped in FixedUpdate.
        var acceptableTorque = TqCurve.Evaluate(EngineRPM);
        if (IsFrontWheelDrive)
        {
            // With no throttle or a forced brake the driven wheels get engine braking scaled by
            // gear ratio, such as inertia 100 times ratio 3 giving 300, and no motor torque.
            if (VerticalAxis == 0 || bforcebreak)
            {
                FrontLeftWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * FrontTorqueSplit;
                FrontRightWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * FrontTorqueSplit;
                FrontLeftWheel.motorTorque = 0;
                FrontRightWheel.motorTorque = 0;
            }
            else
            {
                // Motor torque scales with throttle, so reverse input down to -0.3 gives negative
                // torque.
                FrontLeftWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * FrontTorqueSplit / LoadFrontLeftWheel;
                FrontRightWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * FrontTorqueSplit / LoadFrontRightWheel;
            }
        }
        if (IsBackWheelDrive)
        {
            if (VerticalAxis == 0 || bforcebreak)
            {
                BackLeftWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * BackTorqueSplit;
                BackRightWheel.brakeTorque = EngineInertia * GearRatio[CurrentGear] * BackTorqueSplit;
                BackLeftWheel.motorTorque = 0;
                BackRightWheel.motorTorque = 0;
            }
            else
            {
                BackLeftWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * BackTorqueSplit / LoadBackLeftWheel;
                BackRightWheel.motorTorque = EngineTorque * acceptableTorque * GearRatio[CurrentGear] * VerticalAxis * BackTorqueSplit / LoadBackRightWheel;
            }
        }
    }

    /// <summary>
    /// Runs after ManageAcceleration1, so when active it replaces the rear brake torque set there;
    /// the front wheels are untouched.
    /// </summary>
    public virtual void ManageHandBreak1()
    {
        var HandBrake = 0;
        if (Input.GetKey(KeyCode.Space) || bforcebreak || HBrake > 0)
            HandBrake = 1;
        if (!(HandBrake <= 0))
        {
            BackLeftWheel.brakeTorque = HBrakeTorque;
            BackRightWheel.brakeTorque = HBrakeTorque;
        }
    }

    public virtual void ShiftGears()
    {
        // Unlike the manual path, a change is allowed once exactly TimeGearChangeDT seconds have
        // passed.
        if (!(TimeLastGearChange + TimeGearChangeDT <= Time.time)) return;
        // Upshift needs throttle above 0.5 and RPM above the current gear's EngineRPMShiftUp
        // entry; at the top gear nothing changes and no downshift is tried that frame.
        if (!(VerticalAxis <= 0.5f) && !(EngineRPM <= EngineRPMShiftUp[CurrentGear]))
        {
            if (CurrentGear < GearRatio.Length - 1)
            {
                CurrentGear = CurrentGear + 1;
                TimeLastGearChange = Time.time;
            }
        }
        else
            if (!(EngineRPM >= EngineRPMShiftDown) && CurrentGear > 0)
            {
                CurrentGear = CurrentGear - 1;
                TimeLastGearChange = Time.time;
            }
    }

    public virtual void ManageWheelGrip()
    {
        // Speed in km/h from m/s, read by Update for the HUD and wind audio.
        CurrentVelocityKMH = rigidbody.velocity.magnitude * 3.6f;
        // Below the progression length stiffness is High + Low·(1 − v²/L); at or above it is High
        // alone, so the curve is continuous. Defaults: 0 m/s gives 0.014, 10 m/s (v² 100) gives
        // 0.0115, 20 m/s and faster give 0.004.
        if (!(rigidbody.velocity.sqrMagnitude >= LengthGripForceProgressionFront))
            CurrentStiffnessFront = HighSpeedGripStiffnessFront + (LowSpeedGripStiffnessFront - LowSpeedGripStiffnessFront * rigidbody.velocity.sqrMagnitude / LengthGripForceProgressionFront);
        else
            CurrentStiffnessFront = HighSpeedGripStiffnessFront;
        if (!(rigidbody.velocity.sqrMagnitude >= LengthGripForceProgressionBack))
            CurrentStiffnessBack = HighSpeedGripStiffnessBack + (LowSpeedGripStiffnessBack - LowSpeedGripStiffnessBack * rigidbody.velocity.sqrMagnitude / LengthGripForceProgressionBack);
        else
            CurrentStiffnessBack = HighSpeedGripStiffnessBack;
        // WheelFrictionCurve is a struct, so each curve is copied, edited and assigned back;
        // editing the copy alone would change nothing.
        WheelFrictionCurve frictionCurve = FrontLeftWheel.sidewaysFriction;
        frictionCurve.stiffness = CurrentStiffnessFront;
        FrontLeftWheel.sidewaysFriction = frictionCurve;
        frictionCurve = FrontRightWheel.sidewaysFriction;
        frictionCurve.stiffness = CurrentStiffnessFront;
        FrontRightWheel.sidewaysFriction = frictionCurve;
        frictionCurve = BackLeftWheel.sidewaysFriction;
        frictionCurve.stiffness = CurrentStiffnessBack;
        BackLeftWheel.sidewaysFriction = frictionCurve;
        frictionCurve = BackRightWheel.sidewaysFriction;
        frictionCurve.stiffness = CurrentStiffnessBack;
        BackRightWheel.sidewaysFriction = frictionCurve;
        // Forward stiffness uses the same progression with the Forward tunables, overwriting the
        // sideways values held in the two fields.
        if (!(rigidbody.velocity.sqrMagnitude >= LengthGripForceProgressionFront))
            CurrentStiffnessFront = HighSpeedGripStiffnessFrontForward + (LowSpeedGripStiffnessFrontForward - LowSpeedGripStiffnessFrontForward * rigidbody.velocity.sqrMagnitude / LengthGripForceProgressionFront);
        else
            CurrentStiffnessFront = HighSpeedGripStiffnessFrontForward;
        if (!(rigidbody.velocity.sqrMagnitude >= LengthGripForceProgressionBack))
            CurrentStiffnessBack = HighSpeedGripStiffnessBackForward + (LowSpeedGripStiffnessBackForward - LowSpeedGripStiffnessBackForward * rigidbody.velocity.sqrMagnitude / LengthGripForceProgressionBack);
        else
            CurrentStiffnessBack = HighSpeedGripStiffnessBackForward;
        frictionCurve = FrontLeftWheel.forwardFriction;
        frictionCurve.stiffness = CurrentStiffnessFront;
        FrontLeftWheel.forwardFriction = frictionCurve;
        frictionCurve = FrontRightWheel.forwardFriction;
        frictionCurve.stiffness = CurrentStiffnessFront;
        FrontRightWheel.forwardFriction = frictionCurve;
        frictionCurve = BackLeftWheel.forwardFriction;
        frictionCurve.stiffness = CurrentStiffnessBack;
        BackLeftWheel.forwardFriction = frictionCurve;
        frictionCurve = BackRightWheel.forwardFriction;
        frictionCurve.stiffness = CurrentStiffnessBack;
        BackRightWheel.forwardFriction = frictionCurve;
    }


    public virtual void OnGUI()
    {
        // Slider copies are seeded once from the live tunables; later inspector edits do not reach
        // the sliders.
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
        // Rows are laid out 20 pixels apart inside an 800x400 group at the top-left corner.
        int y = 10;
        GUI.BeginGroup(new Rect(0, 0, 800, 400));
        bShowgui = GUI.Toggle(new Rect(10, y, 250, 20), bShowgui, "Tire Tunings");
        y = y + 20;
        if (bShowgui)
        {
            // The text field is rebuilt from EngineTorque on every call, so text that does not
            // parse as a float is dropped on the next pass, and the torque applies as soon as it
            // parses.
            var strw = RuntimeServices.op_Addition(string.Empty, EngineTorque);
            GUI.Label(new Rect(10, y, 250, 20), "EngineTorque(N/m)");
            strw = GUI.TextField(new Rect(250, y, 250, 20), strw);
            float torque;
            if (float.TryParse(strw, out torque)) EngineTorque = torque;

            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), "----------------Sideways Frictions----------------");

            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), "(BackWheels):");
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("LowSpeedGrip=", LowSpeedGripStiffnessBack_value));
            // Sliders edit only the copies, bounded to 0.0001..0.2.
            LowSpeedGripStiffnessBack_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), LowSpeedGripStiffnessBack_value, 0.0001f, 0.2f);
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("HighSpeedGrip=", HighSpeedGripStiffnessBack_value));
            HighSpeedGripStiffnessBack_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), HighSpeedGripStiffnessBack_value, 0.0001f, 0.2f);
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), "(FrontWheels):");
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("LowSpeedGrip=", LowSpeedGripStiffnessFront_value));
            LowSpeedGripStiffnessFront_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), LowSpeedGripStiffnessFront_value, 0.0001f, 0.2f);
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("HighSpeedGrip=", HighSpeedGripStiffnessFront_value));
            HighSpeedGripStiffnessFront_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), HighSpeedGripStiffnessFront_value, 0.0001f, 0.2f);

            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), "----------------Forward Frictions----------------");

            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), "(BackWheels):");
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("LowSpeedGrip=", LowSpeedGripStiffnessBackForward_value));
            LowSpeedGripStiffnessBackForward_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), LowSpeedGripStiffnessBackForward_value, 0.0001f, 0.2f);
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("HighSpeedGrip=", HighSpeedGripStiffnessBackForward_value));
            HighSpeedGripStiffnessBackForward_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), HighSpeedGripStiffnessBackForward_value, 0.0001f, 0.2f);
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), "(FrontWheels):");
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("LowSpeedGrip=", LowSpeedGripStiffnessFrontForward_value));
            LowSpeedGripStiffnessFrontForward_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), LowSpeedGripStiffnessFrontForward_value, 0.0001f, 0.2f);
            y = y + 20;
            GUI.Label(new Rect(10, y, 250, 20), RuntimeServices.op_Addition("HighSpeedGrip=", HighSpeedGripStiffnessFrontForward_value));
            HighSpeedGripStiffnessFrontForward_value = GUI.HorizontalSlider(new Rect(250, y, 400, 20), HighSpeedGripStiffnessFrontForward_value, 0.0001f, 0.2f);


            y = y + 20;
            // Pressing Update copies all eight slider values into the live tunables used by
            // ManageWheelGrip from the next physics step.
            if (GUI.Button(new Rect(10, y, 250, 20), "Update"))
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
        }
        GUI.EndGroup();
    }

    public virtual void Main()
    {
    }
}
