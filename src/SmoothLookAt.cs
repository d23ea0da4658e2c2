/*
 * Turns the camera toward a target each frame, either by damping its rotation or by snapping to
 * it. It aims at the rigidbody's centre of mass when there is one.
 */
using System;


[System.Serializable]
[UnityEngine.AddComponentMenu("Camera-Control/Smooth Look At")]
public class SmoothLookAt : UnityEngine.MonoBehaviour
{
    public UnityEngine.Transform target;
    public float damping = 6f;
    public bool smooth = true;
    public virtual void  LateUpdate (){
        UnityEngine.Vector3 targetCenter;
        if (target) {
            if (target.rigidbody)
                targetCenter = target.rigidbody.worldCenterOfMass;
            else
                targetCenter = target.position;
            if (smooth) {
                // Look at and dampen the rotation
                UnityEngine.Quaternion rotation = UnityEngine.Quaternion.LookRotation(targetCenter - transform.position);
                // Rotates a fraction `deltaTime` × `damping` of the way each frame; for example, 6
                // × 0.02 gives 12%. `Slerp` clamps values above 1, so slow frames snap to the
                // target.
                transform.rotation = UnityEngine.Quaternion.Slerp(transform.rotation, rotation, UnityEngine.Time.deltaTime * damping);
            } else {
                // Just lookat
                transform.LookAt(targetCenter);
            }
        }
    }

    public virtual void  Start (){
        // Stops physics from rotating this body, so only the code above sets its rotation.
        if (rigidbody)
            rigidbody.freezeRotation = true;
    }

    public virtual void  Main (){
    }
}
