/*
 * Keeps a shadow under the main plate, copying the plate's X/Z position and Y rotation each frame
 * while holding its own starting height and starting rotation.
 */
using UnityEngine;

public class PlateHolderShadow : MonoBehaviour
{
    public Transform mainPlateTransform;

    private Transform _trans;
    private Quaternion _initRotation;
    private Vector3 _initPosition;

    private void Start()
    {
        _trans = transform;
        _initPosition = _trans.position;
        _initRotation = _trans.rotation;
    }

    /// <summary>
    /// Reads the plate's pose after this frame's Update moves.
    /// </summary>
    private void LateUpdate()
    {
        Vector3 mainPlateEulers = mainPlateTransform.eulerAngles;
        _trans.rotation = _initRotation * Quaternion.Euler(0, mainPlateEulers.y, 0);

        Vector3 mainPlatePosition = mainPlateTransform.position;
        _trans.position = new Vector3(mainPlatePosition.x, _initPosition.y, mainPlatePosition.z);
    }
}
