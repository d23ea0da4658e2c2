/*
 * Mixes layered engine sounds for a vehicle. There is an idle source, low, middle and high bands
 * each with off-load and on-load sources, plus gear and turbo children. Start finds these children
 * by name and silences them. SetParams feeds in position, RPM, max RPM, gear and throttle, and
 * plays the gear clip whenever the gear changes. Update turns the RPM ratio and throttle into
 * per-band pitch and volume through AnimationCurves. When blinked is false, SetParams is ignored
 * and OnGUI shows sliders for tuning the sound by hand.
 */
using UnityEngine;

public class VehicleAudio : MonoBehaviour
{
    public GameObject idle_obj;
	public GameObject low_off_obj;
    public GameObject mid_off_obj;
    public GameObject hi_off_obj;

	public GameObject low_on_obj;
	public GameObject mid_on_obj;
	public GameObject hi_on_obj;

	public GameObject gearup;
	public GameObject turbo;

	public float EngineRPM;
	public int CurrentGear;
	public float Throttle;

	/// <summary>
	/// The default pitch curves rise linearly from 0.5 at ratio 0 to 2 at ratio 1; the volume
	/// curves fall from 1 to 0.
	/// </summary>
	public AnimationCurve idle_pitch_urve = AnimationCurve.Linear(0,0.5f,1,2);
    public AnimationCurve idle_volume_curve = AnimationCurve.Linear(0, 1, 1, 0);

    public AnimationCurve low_pitch_curve = AnimationCurve.Linear(0,0.5f,1,2);
    public AnimationCurve low_volume_curve = AnimationCurve.Linear(0, 1, 1, 0);

    public AnimationCurve mid_pitch_curve = AnimationCurve.Linear(0, 0.5f, 1, 2);
    public AnimationCurve mid_volume_curve = AnimationCurve.Linear(0, 1, 1, 0);

    public AnimationCurve hi_pitch_curve = AnimationCurve.Linear(0, 0.5f, 1, 2);
    public AnimationCurve hi_volume_curve = AnimationCurve.Linear(0, 1, 1, 0);




    public AnimationCurve turbo_curve = AnimationCurve.Linear(0,1,1,0);

	
	/// <summary>
	/// Update divides by this value, and SetParams replaces it on every accepted call.
	/// </summary>
	public float MaxEngineRPM = 3000;

    /// <summary>
    /// True means SetParams drives the sound and the debug sliders are hidden. False means the
    /// sliders drive it and SetParams returns at once.
    /// </summary>
    public bool blinked = true;


	void Start()
	{
        // Every named child except turbo must exist, since .gameObject is read straight from the
        // Find result.
        idle_obj = transform.Find("engineidle").gameObject;
        low_off_obj = transform.Find("enginelow_offload").gameObject;
        mid_off_obj = transform.Find("enginemiddle_offload").gameObject;
        hi_off_obj = transform.Find("enginehigh_offload").gameObject;

        low_on_obj = transform.Find("enginelow_onload").gameObject;
        mid_on_obj = transform.Find("enginemiddle_onload").gameObject;
        hi_on_obj = transform.Find("enginehigh_onload").gameObject;

        gearup = transform.Find("gear").gameObject;
		turbo = transform.Find("turbo").gameObject;
		
		// All sources start silent, with volume and pitch at zero, until the first Update sets
		// them from the curves.
		this.idle_obj.audio.volume = 0.0f;
        this.low_off_obj.audio.volume = 0.0f;
        this.mid_off_obj.audio.volume = 0.0f;
		this.hi_off_obj.audio.volume = 0.0f;
		
        this.low_on_obj.audio.volume = 0.0f;
        this.mid_on_obj.audio.volume = 0.0f;
        this.hi_on_obj.audio.volume = 0.0f;
		
		if(turbo)
			this.turbo.audio.volume = 0.0f;
		
		this.idle_obj.audio.pitch = 0.0f;

        this.low_off_obj.audio.pitch = 0.0f;
        this.mid_off_obj.audio.pitch = 0.0f;
        this.hi_off_obj.audio.pitch = 0.0f;
		
        this.low_on_obj.audio.pitch = 0.0f;
        this.mid_on_obj.audio.pitch = 0.0f;
        this.hi_on_obj.audio.pitch = 0.0f;
		
		if(turbo)
			this.turbo.audio.pitch = 0.0f;
    }

    public void SetParams(Vector3 pos_in, float EngineRPM_in, float MaxEngineRPM_in, int CurrentGear_in, float throttle_in)
    {
        // Returning early keeps values set by the debug sliders from being overwritten.
        if (!blinked)
        {
            return;
        }

        if (this.idle_obj)
        {
            // Each sound child is placed at pos_in in world space with no rotation.
            this.idle_obj.transform.position = pos_in;
            this.idle_obj.transform.rotation = Quaternion.identity;
        }
        if (this.low_off_obj)
        {
            this.low_off_obj.transform.position = pos_in;
            this.low_off_obj.transform.rotation = Quaternion.identity;
        }
        if (this.mid_off_obj)
        {
            this.mid_off_obj.transform.position = pos_in;
            this.mid_off_obj.transform.rotation = Quaternion.identity;
        }
        if (this.hi_off_obj)
        {
            this.hi_off_obj.transform.position = pos_in;
            this.hi_off_obj.transform.rotation = Quaternion.identity;
        }

        if (this.low_on_obj)
        {
            this.low_on_obj.transform.position = pos_in;
            this.low_on_obj.transform.rotation = Quaternion.identity;
        }
        if (this.mid_on_obj)
        {
            this.mid_on_obj.transform.position = pos_in;
            this.mid_on_obj.transform.rotation = Quaternion.identity;
        }
        if (this.hi_on_obj)
        {
            this.hi_on_obj.transform.position = pos_in;
            this.hi_on_obj.transform.rotation = Quaternion.identity;
        }

        if (this.gearup)
        {
            this.gearup.transform.position = pos_in;
            this.gearup.transform.rotation = Quaternion.identity;
        }

        this.Throttle = throttle_in;
        this.EngineRPM = EngineRPM_in;

        this.MaxEngineRPM = MaxEngineRPM_in;

        // The stored gear is compared before being overwritten. A change in either direction plays
        // the same gear clip.
        if (CurrentGear_in > CurrentGear)
            OnGearUp();

        if (CurrentGear_in < CurrentGear)
            OnGearDown();

        CurrentGear = CurrentGear_in;

        // With a positive max, the clamp keeps the RPM ratio used in Update at 1 or below.
        if (this.EngineRPM > this.MaxEngineRPM)
            this.EngineRPM = this.MaxEngineRPM;
    }

	void OnGUI()
	{
        if (blinked)
        {
		    return;
        }

		GUI.Box(new Rect(10,10,90,20),"Throttle:" + this.Throttle.ToString());
		// The sliders let throttle range over 0..1 and RPM over 0..MaxEngineRPM.
		this.Throttle = GUI.HorizontalSlider(new Rect(100, 10, 100, 20),this.Throttle,0.0f,1.0f);
		GUI.Box(new Rect(10,30,90,20),"RPM:" + this.EngineRPM);
		this.EngineRPM = GUI.HorizontalSlider(new Rect(100, 30, 100, 20),this.EngineRPM,0.0f,MaxEngineRPM);
	}

	void OnGearUp()
	{
		if (gearup)
		{
			this.gearup.audio.Play();
		}
	}

	void OnGearDown()
	{
		if (gearup)
		{
			this.gearup.audio.Play();
		}
	}

    void Update()
    {
        // The parent is pinned at the origin with no rotation on every frame.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        // Throttle adds at most 0.1 to the pitch input. With throttle 1, RPM 1500 and max 3000,
        // the input is 0.6, and the default curve gives a pitch of 1.4.
        float throttlecoef = this.Throttle / 10.0f;

            // The idle and off-load sources are set here without null checks, so these children
            // must exist.
            this.idle_obj.audio.pitch = this.idle_pitch_urve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            this.low_off_obj.audio.pitch = this.low_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            this.mid_off_obj.audio.pitch = this.mid_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            this.hi_off_obj.audio.pitch = this.hi_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);


            if (this.low_off_obj)
            {
                this.low_off_obj.audio.pitch = this.low_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            }
            if (this.low_on_obj)
            {
                // The on-load sources share the pitch curve of their band's off-load source.
                this.low_on_obj.audio.pitch = this.low_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            }
            if (this.mid_off_obj)
            {
                this.mid_off_obj.audio.pitch = this.mid_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            }
            if (this.mid_on_obj)
            {
                this.mid_on_obj.audio.pitch = this.mid_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            }
            if (this.hi_off_obj)
            {
                this.hi_off_obj.audio.pitch = this.hi_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            }
            if (this.hi_on_obj)
            {
                this.hi_on_obj.audio.pitch = this.hi_pitch_curve.Evaluate(throttlecoef + EngineRPM / MaxEngineRPM);
            }

            // Throttle adds up to 0.5 to the volume input. For each band, this first volume is
            // kept only when that band lacks its off/on pair.
            float volume_coef = this.Throttle / 2.0f;
            this.idle_obj.audio.volume =
                this.idle_volume_curve.Evaluate(volume_coef + EngineRPM / MaxEngineRPM);

            if (this.low_off_obj)
            {
                this.low_off_obj.audio.volume = this.low_volume_curve.Evaluate(volume_coef + EngineRPM / MaxEngineRPM);
            }
            if (this.low_on_obj)
            {
                this.low_on_obj.audio.volume = this.low_volume_curve.Evaluate(volume_coef + EngineRPM / MaxEngineRPM);
            }
            if (this.mid_off_obj)
            {
                this.mid_off_obj.audio.volume = this.mid_volume_curve.Evaluate(volume_coef + EngineRPM / MaxEngineRPM);
            }
            if (this.mid_on_obj)
            {
                this.mid_on_obj.audio.volume = this.mid_volume_curve.Evaluate(volume_coef + EngineRPM / MaxEngineRPM);
            }
            if (this.hi_off_obj)
            {
                this.hi_off_obj.audio.volume = this.hi_volume_curve.Evaluate(volume_coef + EngineRPM / MaxEngineRPM);
            }
            if (this.hi_on_obj)
            {
                this.hi_on_obj.audio.volume = this.hi_volume_curve.Evaluate(volume_coef + EngineRPM / MaxEngineRPM);
            }

            // When a band has both sources, their volumes are recomputed from the RPM ratio alone:
            // off-load is scaled by 1+throttle and on-load by 2×throttle. At ratio 0.5 on the
            // default curve, throttle 0 gives 0.5 and 0; throttle 1 gives 1 and 1.
            if (this.low_off_obj && this.low_on_obj)
            {
                this.low_off_obj.audio.volume = this.low_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (1.0f + Throttle);

                this.low_on_obj.audio.volume = this.low_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * ( 2.0f * Throttle);
            }
            if (this.mid_off_obj && this.mid_on_obj)
            {
                this.mid_off_obj.audio.volume = this.mid_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (1.0f + Throttle);
                this.mid_on_obj.audio.volume = this.mid_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (2.0f * Throttle);
            }
            if (this.hi_off_obj && this.hi_on_obj)
            {
                this.hi_off_obj.audio.volume = this.hi_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (1.0f + Throttle);
                this.hi_on_obj.audio.volume = this.hi_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (2.0f * Throttle);

            }
	}

}
