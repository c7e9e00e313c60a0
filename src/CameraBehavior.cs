using UnityEngine;

/// <summary>
/// Widens the main camera's view with each jump-over and narrows it on the ball's death.
/// </summary>
public class CameraBehavior : MonoBehaviour
{
    [SerializeField] private float jumpOverFOVStep = 2f;
    [SerializeField] private float ballDiedFOV = 50f;
    private float startFOV;
    private Camera myCam;

    void Start()
    {
        myCam = GetComponent<Camera>();
        startFOV = myCam.fieldOfView;
    }
    public void JumpOverCamIncrease()
    {
        myCam.fieldOfView += jumpOverFOVStep;
    }
    public void ResetPerfectFOV()
    {
        myCam.fieldOfView = startFOV;
    }
    public void BallDiedFOV()
    {
        myCam.fieldOfView = ballDiedFOV;
    }
}
