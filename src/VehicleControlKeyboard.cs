/*
 * Reads player input through the InputManager found on "/Game" and sends throttle, steering and
 * handbrake to the vehicle on the same object each frame. On the first Update it registers
 * keyboard and pad actions. Each pair is added together and clamped, so keyboard and pad can be
 * used interchangeably.
 */
using UnityEngine;

public class VehicleControlKeyboard : MonoBehaviour 
{

    public VehicleScript m_current_vehicle;
    public float m_VerticalAxis;
    public float m_HorizontalAxis;
    public float m_HBrake;


    private InputManager m_IM;
    public InputManager.Action m_action_accelerate;
    public InputManager.Action m_action_accelerate_pad;
    public InputManager.Action m_action_Steering;
    public InputManager.Action m_action_Steering_Pad;
    public InputManager.Action m_action_HBrake;
    public InputManager.Action m_action_HBrakePad;
    
    private bool m_binit;

    // Use this for initialization
	void Start ()
    {
        m_VerticalAxis = 0;
        m_HorizontalAxis = 0;
        m_HBrake = 0;
	}

    /// <summary>
    /// If the InputManager is missing, m_binit stays false and registration is tried again on the
    /// next frame.
    /// </summary>
    void _FirstInit()
    {
        m_IM = GameObject.Find("/Game").GetComponent<InputManager>();
        
        if (m_IM == null)
        {
            return;
        }

        m_action_accelerate = m_IM.AddAction("Accelerate", "Vertical");
        m_action_accelerate_pad = m_IM.AddAction("Accelerate", "Axis3");
        m_action_Steering = m_IM.AddAction("Steering", "Horizontal");
        m_action_Steering_Pad = m_IM.AddAction("SteeringPad", "Horizontal");
        // Handbrake actions use no axis name and are bound to a key instead: space for the
        // keyboard, the first joystick button for the pad.
        m_action_HBrake = m_IM.AddAction("Accelerate", string.Empty);
        m_action_HBrake.m_KeyCode = KeyCode.Space;
        m_action_HBrakePad = m_IM.AddAction("AcceleratePad", string.Empty);
        m_action_HBrakePad.m_KeyCode = KeyCode.JoystickButton0;

        m_binit = true;

    }

    void Update()
    {
        if (!m_binit)
        {
            _FirstInit();
        }

        if (m_current_vehicle == null)
        {
            // Uses the inspector-assigned vehicle if there is one; otherwise it looks for one on
            // this object.
            m_current_vehicle = this.GetComponent("VehicleScript") as VehicleScript;
        }

        if (m_current_vehicle == null)
            return;

        m_VerticalAxis = m_action_accelerate.GetAnalogValue();
        // The pad accelerate axis is added with its sign inverted.
        m_VerticalAxis += -m_action_accelerate_pad.GetAnalogValue();
        m_VerticalAxis = Mathf.Clamp(m_VerticalAxis, -1f, 1f);

        m_HorizontalAxis = m_action_Steering.GetAnalogValue();
        m_HorizontalAxis += m_action_Steering_Pad.GetAnalogValue();
        m_HorizontalAxis = Mathf.Clamp(m_HorizontalAxis, -1f, 1f);

        m_HBrake = m_action_HBrake.GetAnalogValue();
        m_HBrake += m_action_HBrakePad.GetAnalogValue();
        // Clamped to 0..1, so pressing both handbrake inputs still gives 1.
        m_HBrake = Mathf.Clamp(m_HBrake, 0f, 1f);

        m_current_vehicle.SetInput(m_VerticalAxis, m_HorizontalAxis, m_HBrake);
    }
}
