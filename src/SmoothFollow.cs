using UnityEngine;

public class SmoothFollow : MonoBehaviour {
    #region PUBLIC MEMBERS

    /// <summary>
    /// What the camera follows; with none the camera stays where it is.
    /// </summary>
    public Transform target;

    /// <summary>
    /// Where the camera sits from the target: x to the side, y up, z behind.
    /// </summary>
    public Vector3 offset = new Vector3(0, 3, 8);

    /// <summary>
    /// Degrees the view turns around the target; 180 looks at its front.
    /// </summary>
    public float userRotationY = 0f;

    /// <summary>
    /// How fast the camera eases toward its place.
    /// </summary>
    public float damping = 3f;

    #endregion PUBLIC MEMBERS

    private void LateUpdate() {
        if(target == null) {
            return;
        }
        Quaternion heading = Quaternion.Euler(0, target.eulerAngles.y + userRotationY, 0);
        Vector3 wanted = target.position + heading * new Vector3(offset.x, offset.y, -offset.z);
        transform.position = Vector3.Lerp(transform.position, wanted, Time.deltaTime * damping);
        transform.LookAt(target);
    }
}
