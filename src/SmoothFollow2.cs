/*
 * Trails a target from a fixed world offset. The camera sits 10 units lower on x than the target,
 * at the same z, with its height eased toward the target's height plus `height`. Each frame it is
 * aimed at the target's centre of mass when the target has a rigidbody, and otherwise at its
 * origin.
 */
using System;


[System.Serializable]
[UnityEngine.AddComponentMenu("Camera-Control/Smooth Follow")]
public class SmoothFollow2 : UnityEngine.MonoBehaviour
{
    public UnityEngine.Transform target;
    public float distance = 10f;
    public float height = 5f;
    public float heightDamping = 2f;
    public float rotationDamping = 3f;
    public float fixedAngle = 30f;
    /// <summary>
    /// Does nothing until a target is set.
    /// </summary>
    public virtual void  LateUpdate (){
        if (!target)
            return ;
        float wantedRotationAngle = fixedAngle;
        float wantedHeight = target.position.y + height;
        float currentRotationAngle = transform.eulerAngles.y;
        float currentHeight = transform.position.y;
        // Damp the rotation around the y-axis
        currentRotationAngle = UnityEngine.Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * UnityEngine.Time.deltaTime);
        // Damp the height
        currentHeight = UnityEngine.Mathf.Lerp(currentHeight, wantedHeight, heightDamping * UnityEngine.Time.deltaTime);
        // Convert the angle into a rotation
        UnityEngine.Quaternion currentRotation = UnityEngine.Quaternion.Euler(0, currentRotationAngle, 0);
        // Place the camera at a fixed offset from the target
        transform.position = target.position - new UnityEngine.Vector3(10, 10, 0);
        // Set the height of the camera
        UnityEngine.Vector3 cameraPosition = transform.position;
        // With `heightDamping` 2 and a 0.02 s frame, the camera closes 4% of the height gap each
        // frame.
        cameraPosition.y = currentHeight;
        transform.position = cameraPosition;
        // Always look at the target
        if (target.rigidbody)
            transform.LookAt(target.rigidbody.worldCenterOfMass);
        else
            transform.LookAt(target);
    }

    public virtual void  Main (){
    }
}
