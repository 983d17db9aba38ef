/*
 * A base photo camera that exposes its serialized Camera and an overridable Init.
 */
using UnityEngine;

public class PhotoCamera : MonoBehaviour
{
    [Header("References")]
    [SerializeField] protected Camera _camera;

    public virtual void Init() {}

    public Camera GetCamera()
    {
        return _camera;
    }
}
