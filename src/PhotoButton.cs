/*
 * A photo shutter button that slides along with the tray and starts a photo when released.
 */
using UnityEngine;

public class PhotoButton : UiAnimationCurveButton
{
    [Header("Tray Offset")]
    public Vector3 trayOpenOffset;
    public AnimationCurve trayOpenOffsetCurve;

    private Vector3 _trayClosedPosition;
    private StationManager _stationManager;

    public override void Setup ()
    {
        base.Setup();

        // Taken at Setup as the closed-tray resting point for the slide.
        _trayClosedPosition = trans.position;
        _stationManager = Game.Instance.stationManager;
    }

    public override void Release (bool playAnimation = false)
    {
        // Ignored while disabled or while stations are sliding toward a target, so no photo starts
        // during a transition.
        if (!IsEnabled() || _stationManager.stationDragging.IsMovingTowardsTargetStation())
            return;
        
        base.Release(playAnimation);

        Game.Instance.photoCaptureController.TakePhotoFromButton();
    }

    public override void Tick()
    {
        base.Tick();

        float openAmount = Game.Instance.trayManager.GetTrayOpenAmount();
        float evaluatedCurve = trayOpenOffsetCurve.Evaluate(openAmount);
        // For example, a curve value of 0.5 places the button halfway to the open offset.
        trans.position = Vector3.Lerp(_trayClosedPosition, _trayClosedPosition + trayOpenOffset, evaluatedCurve);
    }
}
