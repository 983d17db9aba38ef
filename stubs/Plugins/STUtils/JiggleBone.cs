// Stand-in for the STUtils jiggle-bone component: holds an offset rotation on top of the bone's rest pose.
using UnityEngine;

namespace STUtils
{
    public class JiggleBone : MonoBehaviour
    {
        Quaternion _restLocalRotation = Quaternion.identity;
        bool _hasRestPose;

        void Awake()
        {
            StoreRestPose();
        }

        void StoreRestPose()
        {
            if (!_hasRestPose)
            {
                _restLocalRotation = transform.localRotation;
                _hasRestPose = true;
            }
        }

        public void SetOffsetRotation(Quaternion offset)
        {
            StoreRestPose();
            transform.localRotation = _restLocalRotation * offset;
        }
    }
}
