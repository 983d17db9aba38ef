/*
 * Spins the object about rotationAxis at speed degrees per second. After FinishRotation is called,
 * it keeps spinning until its yaw crosses the starting yaw. It then snaps back to the starting
 * rotation and disables itself.
 */
using UnityEngine;

public class RotateObjects : MonoBehaviour 
{
    public Vector3 rotationAxis = new Vector3(0, 1, 0);
    public float speed = 90;
    private Quaternion _originalRotation;

    private bool _finishRotation = false;

    void Start()
    {
        _originalRotation = transform.rotation;
    }

    void Update()
    {
        if (_finishRotation)
        {
            var pre = transform.rotation;
            
            transform.Rotate(rotationAxis * Time.deltaTime * speed);

            var after = transform.rotation;

            // Only the y Euler angle is compared. DeltaAngle gives a signed difference in the
            // range -180 to 180 degrees.
            var preOriginDeltaAngle = Mathf.DeltaAngle(_originalRotation.eulerAngles.y, pre.eulerAngles.y);
            var afterOriginDeltaAngle = Mathf.DeltaAngle(_originalRotation.eulerAngles.y, after.eulerAngles.y);

            // The check is limited to within 90 degrees of the start. Otherwise the sign flip at
            // ±180, on the far side of the turn, would look like crossing the origin.
            if (Mathf.Abs(preOriginDeltaAngle) < 90)
            {
                
                var signPre = Mathf.Sign(preOriginDeltaAngle);
                var signAfter = Mathf.Sign(afterOriginDeltaAngle);
            
                // Example: the yaw is -3 degrees before the step and +2 degrees after it, so the
                // signs differ and the object snaps back and stops updating.
                if (signPre != signAfter)
                {
                    transform.rotation = _originalRotation;
                    enabled = false;
                }    
            }
        }
        else
        {
            transform.Rotate(rotationAxis * Time.deltaTime * speed);
        }
    }

    public void FinishRotation()
    {
        _finishRotation = true;
    }
}
