/*
 * A photo camera that aims at, and backs away from, the bounds of whatever it must frame, measured
 * from its starting local position.
 */
using UnityEngine;

public class DynamicPhotoCamera : PhotoCamera {
    [Header("Settings")]
    public bool lookAtBoundsCenter;
    public bool moveBackOnOutsideFraming;
    public float moveBackAmount = 1f;
    public float maxMoveBackAmount = 2f;

    [Header("References")]
    public Transform plateTransform;

    private Vector3 _initPosition;

    public override void Init() {
        base.Init();

        _initPosition = transform.localPosition;
    }

    public void SetCameraFraming(Bounds renderBounds)
    {
        if(lookAtBoundsCenter){
            transform.LookAt(renderBounds.center);
        }

        if(moveBackOnOutsideFraming){
            // Resetting first keeps the push-back from piling up across repeated calls.
            transform.localPosition = _initPosition;
            float pushBackAmount = 0f;

            Vector3 pos = _camera.WorldToViewportPoint(renderBounds.max);
            Vector3 min = _camera.WorldToViewportPoint(renderBounds.min);

            // Measures how large the box corners appear in viewport units. For example, a width of
            // 0.6 exceeds 0.5 and a height of 0.9 exceeds 0.8, giving 1.5. That stays under a
            // maxMoveBackAmount of 2, so the camera moves 1.5 × moveBackAmount back along its
            // local forward.
            float horizontal = Mathf.Abs(pos.x - min.x);
            float vertical = Mathf.Abs(pos.y - min.y);

            if(horizontal > 0.5f){
                pushBackAmount += horizontal;
            }

            if(vertical > 0.8f){
                pushBackAmount += vertical;
            }

            pushBackAmount = Mathf.Clamp(pushBackAmount, 0, maxMoveBackAmount);
            transform.localPosition = _initPosition - (transform.localRotation * Vector3.forward * pushBackAmount * moveBackAmount);
        }
    }
}
