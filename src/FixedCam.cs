/// <summary>
/// Positions the camera for the currently driven car and switches between cars and viewpoints.
/// `Start` copies `defaultcars` into the dynamic `cars` list, which `AddCar` can extend. It then
/// calls `SelectNextCar`, which passes the `binputs` flag of `VehicleScript` to one car and resets
/// the view. `offset` is the shared target every mode reads: a named mount child of the current
/// car, or the car itself in follow mode. `Update` reads keys, and `LateUpdate` places the camera
/// after the cars have moved for the frame.
/// </summary>
[System.Serializable]
public class FixedCam : UnityEngine.MonoBehaviour
{
    public CameraMode cameraMode = CameraMode.camera_capot;
    public UnityEngine.Transform offset;
    /// <summary>
    /// Items in this untyped list are reached through runtime lookups, so a missing method or
    /// component shows up only when the game runs.
    /// </summary>
    public UnityScript.Lang.Array cars = new UnityScript.Lang.Array();
    public UnityEngine.Transform[] defaultcars;
    public int curcar;
    public UnityEngine.Transform[] cameraspots;
    public int currspotidx;
    public bool bcameraback;
    public float distance = 10f;
    public float height = 5f;
    public float heightDamping = 2f;
    public float rotationDamping = 3f;
    public virtual void  AddCar (UnityEngine.Transform car_in){
        cars.push(car_in);
    }

    /// <summary>
    /// Cycles follow, bumper, capot, side and back to follow, loading the matching mount from the
    /// current car. `camera_spot` and `camera_fixe` are not handled here and stay unchanged.
    /// </summary>
    public virtual void  SelectNextCameraMode (){
        if (cameraMode == CameraMode.camera_follow) {
            cameraMode = CameraMode.camera_bumper;
            offset = (UnityEngine.Transform)UnityScript.Lang.UnityRuntimeServices.Invoke(cars[curcar], "Find", new object[] {
                        "CameraBumper"}, typeof(UnityEngine.MonoBehaviour));
        }else if (cameraMode == CameraMode.camera_bumper) {
            cameraMode = CameraMode.camera_capot;
            offset = (UnityEngine.Transform)UnityScript.Lang.UnityRuntimeServices.Invoke(cars[curcar], "Find", new object[] {
                        "CameraCapot"}, typeof(UnityEngine.MonoBehaviour));
        }else if (cameraMode == CameraMode.camera_capot) {
            cameraMode = CameraMode.camera_side;
            offset = (UnityEngine.Transform)UnityScript.Lang.UnityRuntimeServices.Invoke(cars[curcar], "Find", new object[] {
                        "CameraSide"}, typeof(UnityEngine.MonoBehaviour));
        }else if (cameraMode == CameraMode.camera_side) {
            cameraMode = CameraMode.camera_follow;
            offset = (UnityEngine.Transform)cars[curcar];
        }
    }

    public virtual void  SelectNextCar (){
        // Turns off input on every car first, so only the car chosen below stays drivable.
        for (int i = 0; i < cars.length; i++)
            if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(cars[i], null))
                Boo.Lang.Runtime.RuntimeServices.SetProperty(Boo.Lang.Runtime.RuntimeServices.Invoke(cars[i], "GetComponent", new object[] {
                        "VehicleScript"}), "binputs", false);
        // Advances and wraps the index. `curcar` starts at 0, so with three cars the first call
        // selects index 1, and with one car it wraps back to 0.
        ++curcar;
        if (curcar >= cars.length)
            curcar = 0;
        // A null slot ends the call with every car's input off and the camera mode unchanged.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(cars[curcar], null))
            return ;
        Boo.Lang.Runtime.RuntimeServices.SetProperty(Boo.Lang.Runtime.RuntimeServices.Invoke(cars[curcar], "GetComponent", new object[] {
                "VehicleScript"}), "binputs", true);
        // Setting bumper and then stepping once always lands on capot with the "CameraCapot"
        // mount.
        cameraMode = CameraMode.camera_bumper;
        SelectNextCameraMode();
    }

    public virtual void  Start (){
        for (int i = 0; i < defaultcars.Length; i++)
            cars.push(defaultcars[i]);
        SelectNextCar();
    }

    public virtual void  Update (){
        // Control or Fire3 steps to the next view once per press.
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.RightControl) || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.LeftControl) || UnityEngine.Input.GetButtonDown("Fire3"))
            SelectNextCameraMode();
        // Set on every frame Shift is held and cleared in `LateUpdate`, so the rear view lasts
        // only while the key is held.
        if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftShift) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightShift) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.JoystickButton3))
            bcameraback = true;
    }

    public virtual void  LateUpdate (){
        // In fixed mode, the camera is left exactly where it is.
        if (cameraMode == CameraMode.camera_fixe)
            return ;
        if (bcameraback) {
            bcameraback = false;
            // Faces the point behind the mount, then moves 0.5 up and 2 units behind it, keeping
            // that backward rotation.
            transform.position = offset.position;
            transform.LookAt(offset.position - offset.forward);
            transform.position = offset.position + new UnityEngine.Vector3(0, 0.5f, 0);
            transform.position = transform.position - offset.forward * 2;
            // Skips the normal mode handling for this frame.
            return ;
        }
        // Picks the nearest camera spot. The check is strictly less, so on a tie the earlier index
        // wins. The large start value means any spot closer than 10,000,000 beats the first
        // comparison.
        if (cameraMode == CameraMode.camera_spot && cameraspots.Length > 0) {
            float curmag = 10000000;
            currspotidx = 0;
            UnityEngine.Vector3 distancevector = offset.position;
            for (int i = 0; i < cameraspots.Length; i++) {
                distancevector = offset.position - cameraspots[i].position;
                if (!(distancevector.magnitude >= curmag)) {
                    curmag = distancevector.magnitude;
                    currspotidx = i;
                }
            }
            transform.position = cameraspots[currspotidx].position;
            transform.LookAt(offset.position);
        } else if (cameraMode == CameraMode.camera_follow) SmoothFollow(); else if (offset != null) {
            transform.position = offset.position;
            transform.rotation = offset.rotation;
        }
    }

    /// <summary>
    /// Eases the camera's yaw and height toward the target, then places it `distance` units behind
    /// along the eased yaw. Each frame closes a fraction `damping` × `deltaTime` of the gap; for
    /// example, `rotationDamping` 3 at 60 fps closes 5% of the remaining angle.
    /// </summary>
    public virtual void  SmoothFollow (){
        float wantedRotationAngle = offset.eulerAngles.y;
        float wantedHeight = offset.position.y + height;
        float currentRotationAngle = transform.eulerAngles.y;
        float currentHeight = transform.position.y;
        currentRotationAngle = UnityEngine.Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * UnityEngine.Time.deltaTime);
        currentHeight = UnityEngine.Mathf.Lerp(currentHeight, wantedHeight, heightDamping * UnityEngine.Time.deltaTime);
        UnityEngine.Quaternion currentRotation = UnityEngine.Quaternion.Euler(0, currentRotationAngle, 0);
        transform.position = offset.position;
        transform.position = transform.position - currentRotation * UnityEngine.Vector3.forward * distance;
        UnityEngine.Vector3 cameraPosition = transform.position;
        // The height is replaced after placing the camera, so only the eased height is kept, not
        // the target's.
        cameraPosition.y = currentHeight;
        transform.position = cameraPosition;
        transform.LookAt(offset);
    }

    public virtual void  Main (){
    }
}

public enum CameraMode
{
    camera_follow,
    camera_bumper,
    camera_capot,
    camera_side,
    camera_spot,
    camera_fixe
}
