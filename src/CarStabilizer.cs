/// <summary>
/// Brings a nearly still rigidbody to rest. On each physics step, linear and angular velocity are
/// checked separately, and each is set to zero when its magnitude is at or below its threshold; for
/// example, a speed of exactly 0.2 is zeroed.
/// </summary>
[System.Serializable]
public class CarStabilizer : UnityEngine.MonoBehaviour
{
    public float MinimalVelocity = 0.2f;
    public float MinimalAngularVelocity = 0.2f;
    public virtual void  FixedUpdate (){
        if (!(UnityEngine.Mathf.Abs(rigidbody.velocity.magnitude) > MinimalVelocity))
            rigidbody.velocity = UnityEngine.Vector3.zero;
        if (!(UnityEngine.Mathf.Abs(rigidbody.angularVelocity.magnitude) > MinimalAngularVelocity))
            rigidbody.angularVelocity = UnityEngine.Vector3.zero;
    }

    public virtual void  Main (){
    }
}
