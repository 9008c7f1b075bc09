using UnityEngine;

public class Vehicle : MonoBehaviour {
    #region PUBLIC MEMBERS

    /// <summary>
    /// What the chase camera follows when driving forward.
    /// </summary>
    public GameObject cameraTarget;

    /// <summary>
    /// What the chase camera follows in reverse.
    /// </summary>
    public GameObject cameraTargetReverse;

    /// <summary>
    /// The pose of camera view 1.
    /// </summary>
    public Transform cameraTransform2;

    /// <summary>
    /// True while the chassis touches something.
    /// </summary>
    public bool chassisCollision = false;

    #endregion PUBLIC MEMBERS

    private void OnCollisionEnter() {
        chassisCollision = true;
    }

    private void OnCollisionExit() {
        chassisCollision = false;
    }
}
