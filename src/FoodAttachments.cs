/*
 * Links points on food instances so that connected pieces can act on each other. Each point stores
 * a local position and normal on its owner, plus the point it is joined to on another food. Send
 * methods forward the call across that link to the connected point's owner, while the plain
 * versions act on the point's own owner. Position and normal resolve to world space through the
 * root instance's game object, after first applying the owner's localToWorldMatrix when the owner
 * has no game object of its own. FoodAttachments is simply a list of these points.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class FoodAttachmentPoint
{
    public FoodInstance ownerInstance;
    public FoodAttachmentPoint connectedPoint;

    public Vector3 localNormal;
    public Vector3 localPosition;

    /// <summary>
    /// Calculated from localNormal
    /// </summary>
    private float _localAngleOffset;

    public Vector3 position
    {
        get
        {
            var pos = localPosition;
            if (ownerInstance.foodGameObject == null)
            {
                pos = ownerInstance.localToWorldMatrix.MultiplyPoint(localPosition);
            }

            return ownerInstance.rootFoodInstance.foodGameObject.transform.localToWorldMatrix.MultiplyPoint(pos);
        }
    }
    public Vector3 normal
    {
        get
        {
            var norm = localNormal;
            if (ownerInstance.foodGameObject == null)
            {
                norm = ownerInstance.localToWorldMatrix.MultiplyVector(localNormal);
            }

            return ownerInstance.rootFoodInstance.foodGameObject.transform.localToWorldMatrix.MultiplyVector(norm);
        }
    }
    /// <summary>
    /// The getter recomputes the angle in radians from the current normal, for example a normal of
    /// (0,1) gives π/2.
    /// </summary>
    public float localAngleOffset
    {
        get
        {
            var norm = localNormal;
            if (ownerInstance.foodGameObject == null)
            {
                norm = ownerInstance.localToWorldMatrix.MultiplyVector(norm);
            }

            return Mathf.Atan2(norm.y, norm.x);
        }
        set
        {
            _localAngleOffset = value;
        }
    }

    public void SendSwitchRootInstance(FoodInstance newRootInstance)
    {
        // Does nothing when the point is unconnected or connected to itself.
        if (connectedPoint == null || connectedPoint == this) return;

        connectedPoint.SwitchRootInstance(newRootInstance);
    }

    public void SwitchRootInstance(FoodInstance newRootInstance)
    {
        ownerInstance.SwitchRootInstance(newRootInstance, this);
    }

    /// <summary>
    /// connectedPoint must be set here, because unlike SendSwitchRootInstance this has no null
    /// check.
    /// </summary>
    public Bounds SendGetBounds()
    {
        return connectedPoint.GetBounds();
    }

    public Bounds GetBounds()
    {
        return ownerInstance.GetCombinedBounds(normalizeRotation: false);
    }

    public void DestroyFoodInstance()
    {
        ownerInstance.DestroyFoodInstance();
    }

    public void SendDestroyFoodInstance()
    {
        connectedPoint.DestroyFoodInstance();
    }

    public FoodAttachmentPoint(Vector3 position, Vector3 normal, FoodInstance ownerInstance)
    {
        this.localPosition = position;
        this.localNormal = normal;

        this.localAngleOffset = Mathf.Atan2(localNormal.y, localNormal.x);

        this.ownerInstance = ownerInstance;
    }
}

public class FoodAttachments : List<FoodAttachmentPoint> { }
