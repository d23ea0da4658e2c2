/// <summary>
/// Mixes looping engine sound layers by engine revs and throttle. The layers are idle plus low,
/// middle and high bands, each with an off-load and an on-load version. `Start` finds the layer
/// child objects by name and silences them. A caller then sends position, rpm, max rpm, gear and
/// throttle through `SetParams`, which moves the layers, stores the values and plays the gear clip
/// when the gear number changes. Each `Update` turns the stored values into pitch and volume for
/// each layer through the curves. `blinked` chooses the input: when true, `SetParams` applies; when
/// false, `SetParams` is ignored and `OnGUI` shows sliders for setting throttle and rpm by hand.
/// </summary>
[System.Serializable]
public class caraudiomgr : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject idle_obj;
    public UnityEngine.GameObject low_off_obj;
    public UnityEngine.GameObject mid_off_obj;
    public UnityEngine.GameObject hi_off_obj;
    public UnityEngine.GameObject low_on_obj;
    public UnityEngine.GameObject mid_on_obj;
    public UnityEngine.GameObject hi_on_obj;
    public UnityEngine.GameObject gearup;
    public UnityEngine.GameObject turbo;
    /// <summary>
    /// By default, each pitch curve maps 0 to 0.5 and 1 to 2, and each volume curve fades from 1 at
    /// 0 to 0 at 1.
    /// </summary>
    public UnityEngine.AnimationCurve idle_pitch_urve = UnityEngine.AnimationCurve.Linear(0, 0.5f, 1, 2);
    public UnityEngine.AnimationCurve idle_volume_curve = UnityEngine.AnimationCurve.Linear(0, 1, 1, 0);
    public UnityEngine.AnimationCurve low_pitch_curve = UnityEngine.AnimationCurve.Linear(0, 0.5f, 1, 2);
    public UnityEngine.AnimationCurve low_volume_curve = UnityEngine.AnimationCurve.Linear(0, 1, 1, 0);
    public UnityEngine.AnimationCurve mid_pitch_curve = UnityEngine.AnimationCurve.Linear(0, 0.5f, 1, 2);
    public UnityEngine.AnimationCurve mid_volume_curve = UnityEngine.AnimationCurve.Linear(0, 1, 1, 0);
    public UnityEngine.AnimationCurve hi_pitch_curve = UnityEngine.AnimationCurve.Linear(0, 0.5f, 1, 2);
    public UnityEngine.AnimationCurve hi_volume_curve = UnityEngine.AnimationCurve.Linear(0, 1, 1, 0);
    public UnityEngine.AnimationCurve turbo_curve = UnityEngine.AnimationCurve.Linear(0, 1, 1, 0);
    /// <summary>
    /// Divisor for every rpm ratio below; at zero, the ratio becomes infinite or NaN.
    /// </summary>
    public float MaxEngineRPM = 3000f;
    public float EngineRPM;
    public int CurrentGear;
    public float Throttle;
    /// <summary>
    /// True means live values from `SetParams`; false means the hand-set `OnGUI` sliders.
    /// </summary>
    public bool blinked = true;
    public virtual void  Start (){
        // `.gameObject` is read straight from each `Find` result, so every named child, including
        // "turbo", must exist or `Start` throws.
        idle_obj = transform.Find("engineidle").gameObject;
        low_off_obj = transform.Find("enginelow_offload").gameObject;
        mid_off_obj = transform.Find("enginemiddle_offload").gameObject;
        hi_off_obj = transform.Find("enginehigh_offload").gameObject;
        low_on_obj = transform.Find("enginelow_onload").gameObject;
        mid_on_obj = transform.Find("enginemiddle_onload").gameObject;
        hi_on_obj = transform.Find("enginehigh_onload").gameObject;
        gearup = transform.Find("gear").gameObject;
        turbo = transform.Find("turbo").gameObject;
        // Zero volume and pitch keep every layer silent until the first `Update` computes real
        // values.
        idle_obj.audio.volume = 0;
        low_off_obj.audio.volume = 0;
        mid_off_obj.audio.volume = 0;
        hi_off_obj.audio.volume = 0;
        low_on_obj.audio.volume = 0;
        mid_on_obj.audio.volume = 0;
        hi_on_obj.audio.volume = 0;
        if (turbo)
            turbo.audio.volume = 0;
        idle_obj.audio.pitch = 0;
        low_off_obj.audio.pitch = 0;
        mid_off_obj.audio.pitch = 0;
        hi_off_obj.audio.pitch = 0;
        low_on_obj.audio.pitch = 0;
        mid_on_obj.audio.pitch = 0;
        hi_on_obj.audio.pitch = 0;
        if (turbo)
            turbo.audio.pitch = 0;
    }

    public virtual void  SetParams (UnityEngine.Vector3 pos_in, float EngineRPM_in, float MaxEngineRPM_in, float CurrentGear_in, float throttle_in){
        // In slider mode, incoming values are dropped so they don't overwrite what the sliders
        // set.
        if (!blinked)
            return ;
        // Every layer is put at the given position with world-aligned rotation; null layers are
        // skipped.
        if (idle_obj) {
            idle_obj.transform.position = pos_in;
            idle_obj.transform.rotation = UnityEngine.Quaternion.identity;
        }
        if (low_off_obj) {
            low_off_obj.transform.position = pos_in;
            low_off_obj.transform.rotation = UnityEngine.Quaternion.identity;
        }
        if (mid_off_obj) {
            mid_off_obj.transform.position = pos_in;
            mid_off_obj.transform.rotation = UnityEngine.Quaternion.identity;
        }
        if (hi_off_obj) {
            hi_off_obj.transform.position = pos_in;
            hi_off_obj.transform.rotation = UnityEngine.Quaternion.identity;
        }
        if (low_on_obj) {
            low_on_obj.transform.position = pos_in;
            low_on_obj.transform.rotation = UnityEngine.Quaternion.identity;
        }
        if (mid_on_obj) {
            mid_on_obj.transform.position = pos_in;
            mid_on_obj.transform.rotation = UnityEngine.Quaternion.identity;
        }
        if (hi_on_obj) {
            hi_on_obj.transform.position = pos_in;
            hi_on_obj.transform.rotation = UnityEngine.Quaternion.identity;
        }
        if (gearup) {
            gearup.transform.position = pos_in;
            gearup.transform.rotation = UnityEngine.Quaternion.identity;
        }
        Throttle = throttle_in;
        EngineRPM = EngineRPM_in;
        MaxEngineRPM = MaxEngineRPM_in;
        // The gear clip plays when the gear number goes up or down and stays silent when it is
        // unchanged. For example, going from stored 2 to 3 calls `OnGearUp`.
        if (!(CurrentGear_in <= CurrentGear))
            OnGearUp();
        if (!(CurrentGear_in >= CurrentGear))
            OnGearDown();
        // The cast truncates toward zero (2.7 becomes 2), and under `checked` it throws if the
        // value can't fit in an int.
        CurrentGear = checked((int)CurrentGear_in);
        // Caps rpm at the maximum so the rpm ratio used in `Update` is at most 1; negative rpm is
        // not clamped.
        if (!(EngineRPM <= MaxEngineRPM))
            EngineRPM = MaxEngineRPM;
    }

    /// <summary>
    /// Shown only in slider mode; the sliders limit throttle to 0..1 and rpm to 0..`MaxEngineRPM`.
    /// </summary>
    public virtual void  OnGUI (){
        if (blinked)
            return ;
        UnityEngine.GUI.Box(new UnityEngine.Rect(10, 10, 90, 20), "Throttle:" + Throttle);
        Throttle = UnityEngine.GUI.HorizontalSlider(new UnityEngine.Rect(100, 10, 100, 20), Throttle, 0, 1);
        UnityEngine.GUI.Box(new UnityEngine.Rect(10, 30, 90, 20), "RPM:" + EngineRPM);
        EngineRPM = UnityEngine.GUI.HorizontalSlider(new UnityEngine.Rect(100, 30, 100, 20), EngineRPM, 0, MaxEngineRPM);
    }

    /// <summary>
    /// Up and down shifts play the same gear clip.
    /// </summary>
    public virtual void  OnGearUp (){
        if (gearup)
            gearup.audio.Play();
    }

    public virtual void  OnGearDown (){
        if (gearup)
            gearup.audio.Play();
    }

    public virtual void  Update (){
        // Pins this object at the world origin with no rotation each frame.
        transform.position = UnityEngine.Vector3.zero;
        transform.rotation = UnityEngine.Quaternion.identity;
        // Pitch input is the rpm ratio plus a tenth of the throttle. For example, throttle 1 and
        // 1500/3000 rpm give 0.6, which the default curve maps to pitch 1.4.
        float throttlecoef = Throttle / 10;
        idle_obj.audio.pitch = idle_pitch_urve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        low_off_obj.audio.pitch = low_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        mid_off_obj.audio.pitch = mid_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        hi_off_obj.audio.pitch = hi_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        // Off-load and on-load versions of a band use the same curve, so they always share a
        // pitch.
        if (low_off_obj)
            low_off_obj.audio.pitch = low_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        if (low_on_obj)
            low_on_obj.audio.pitch = low_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        if (mid_off_obj)
            mid_off_obj.audio.pitch = mid_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        if (mid_on_obj)
            mid_on_obj.audio.pitch = mid_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        if (hi_off_obj)
            hi_off_obj.audio.pitch = hi_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        if (hi_on_obj)
            hi_on_obj.audio.pitch = hi_pitch_curve.Evaluate(throttlecoef + (EngineRPM / MaxEngineRPM));
        // Volume input is the rpm ratio plus half the throttle. For example, throttle 1 at ratio
        // 0.5 gives 1.0, which the default curve maps to 0.
        float volume_coef = Throttle / 2;
        // Idle keeps this volume, while a band's volumes are replaced below whenever both of its
        // versions exist.
        idle_obj.audio.volume = idle_volume_curve.Evaluate(volume_coef + (EngineRPM / MaxEngineRPM));
        if (low_off_obj)
            low_off_obj.audio.volume = low_volume_curve.Evaluate(volume_coef + (EngineRPM / MaxEngineRPM));
        if (low_on_obj)
            low_on_obj.audio.volume = low_volume_curve.Evaluate(volume_coef + (EngineRPM / MaxEngineRPM));
        if (mid_off_obj)
            mid_off_obj.audio.volume = mid_volume_curve.Evaluate(volume_coef + (EngineRPM / MaxEngineRPM));
        if (mid_on_obj)
            mid_on_obj.audio.volume = mid_volume_curve.Evaluate(volume_coef + (EngineRPM / MaxEngineRPM));
        if (hi_off_obj)
            hi_off_obj.audio.volume = hi_volume_curve.Evaluate(volume_coef + (EngineRPM / MaxEngineRPM));
        if (hi_on_obj)
            hi_on_obj.audio.volume = hi_volume_curve.Evaluate(volume_coef + (EngineRPM / MaxEngineRPM));
        // When a band has both versions, the volume curve is read on the rpm ratio alone. Off-load
        // is scaled by 1 plus throttle and on-load by twice the throttle. For example, a curve
        // value of 0.5 at throttle 0.5 gives off 0.75 and on 0.5; at throttle 0 the on-load layer
        // is silent.
        if (low_off_obj && low_on_obj) {
            low_off_obj.audio.volume = low_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (1 + Throttle);
            low_on_obj.audio.volume = low_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * 2 * Throttle;
        }
        if (mid_off_obj && mid_on_obj) {
            mid_off_obj.audio.volume = mid_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (1 + Throttle);
            mid_on_obj.audio.volume = mid_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * 2 * Throttle;
        }
        if (hi_off_obj && hi_on_obj) {
            hi_off_obj.audio.volume = hi_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * (1 + Throttle);
            hi_on_obj.audio.volume = hi_volume_curve.Evaluate(EngineRPM / MaxEngineRPM) * 2 * Throttle;
        }
    }

    public virtual void  Main (){
    }
}
