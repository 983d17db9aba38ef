/*
 * Runs the in-game photo sequence. A button press picks the capture camera, plays the capture
 * animation and takes over touch input. Separate protected steps capture an optional drop shadow,
 * request the shot, slow time and free input again. The shot is taken in the next Update: it is
 * rendered into a 1024×1024 temporary texture, copied into the screenshot shown on the photo
 * material, watermarked and optionally saved as PNG. Update also ramps time scale and mixer pitch
 * and volume toward a target set by the dim and dismiss steps.
 */
using UnityEngine;
using Telvelix.Camera;
using UnityEngine.Audio;

public class PhotoCaptureController : MonoBehaviour
{
    [Header("Editor Settings")]
    public bool capturePhotoWithKey;

    [Header("Screenshot Settings")]
    private const int ScreenshotWidth = 1024;
    private const int ScreenshotHeight = 1024;

    [Header("Slowmotion Settings")]
    public float timeScaleDurationToZero = 2f;
    public float timeScaleDurationToOne = 1f;
    private string _audioMixerGroupPitchName = "PhotoAffectedPitch";
    private string _audioMixerGroupVolumeName = "PhotoAffectedVolume";

    [Header("Sound Effects")]
    public SAEffect cameraFlashSound;
    public SAEffect polaroidBigAppearSound;
    public SAEffect polaroidBigRemoveSound;

    [Header("References")]
    [SerializeField] private BackdropImage _backdropImage;
    [SerializeField] private DynamicPhotoCamera _platingCaptureCamera;
    [SerializeField] private Camera _platingCaptureBackgroundCamera;
    [SerializeField] private Camera _platingCaptureDropShadowCamera;
    [SerializeField] private PhotoCamera _servingCaptureCamera;
    [SerializeField] private Shader _dropShadowPostProcessShader;
    [SerializeField] private Material _dropShadowBlitMaterial;
    private Camera _currentCaptureCamera;
    [SerializeField] private Camera _previewCamera;
    [SerializeField] private Material _photoMaterial;
    [SerializeField] private Texture2D _watermarkTexture;
    [SerializeField] private Animator _animator;
    [SerializeField] private AudioMixer _audioMixer;

    /// <summary>
    /// Watermark x is the width minus the watermark width minus LogoBorderX, so a 1024-wide shot
    /// with a 128-wide logo places it at 854. LogoBorderY is passed as the y.
    /// </summary>
    public int LogoBorderX = 42;
    public int LogoBorderY = 6;
    private Texture2D _screenshot;
    public Texture2D Screenshot => _screenshot;

    private StationManager _stationManager;
    private PlatingStation _platingStation;
    private TrayManager _trayManager;
    private ShadowManager _shadowManager;
    public bool IsTakingPhoto { get; private set; }
    public bool IsPresentingPhoto { get; private set; }

    private static int _cameraAntialiasing = 0;

    private int _BackgroundTexID;

    /// <summary>
    /// Target and current time scale; they differ only while a slow-down or speed-up is in
    /// progress.
    /// </summary>
    private float _timeScaleTarget = 1f;
    private float _currentTimeScale = 1f;
    /// <summary>
    /// Set by the drop-shadow step; the backdrop capture reads it to decide whether to blend the
    /// shadow and whether framing is still needed.
    /// </summary>
    private bool _didCaptureDropShadow;
    private PhotoState _photoState;
    private bool _canPutPhotoAway;
    private int _defaultAntiAliasing;
    private STTouch _touch;
    private bool _touchOverGUI;
    private Texture2D _shadowTex;

    private void Awake () 
    {
        // A single reusable RGB screenshot buffer. Its reference is reassigned to the watermark
        // result.
        _screenshot = new Texture2D(ScreenshotWidth, ScreenshotHeight, TextureFormat.RGB24, false);
        _BackgroundTexID = Shader.PropertyToID("_BackgroundTex");
    }

    private void Start ()
    {
        IsTakingPhoto = false;
        IsPresentingPhoto = false;
        _stationManager = Game.Instance.stationManager;
        _trayManager = Game.Instance.trayManager;
        _shadowManager = ShadowManager.Instance;
        _platingStation = _stationManager.GetStation(StationType.PlatePresentation) as PlatingStation;

        _platingCaptureCamera.Init();
        _backdropImage.Init();
    }

    private void Update()
    {
        bool updateTimeSacle = false;
        if(_currentTimeScale < _timeScaleTarget){
            // Uses unscaled time so the ramp keeps running at time scale 0. With
            // timeScaleDurationToOne at 1, going from 0 to 1 takes one real second, clamped at 1.
            _currentTimeScale += Time.unscaledDeltaTime / timeScaleDurationToOne;
            if(_currentTimeScale > 1f){
                _currentTimeScale = 1.0f;
            }
            updateTimeSacle = true;
        }
        else if (_currentTimeScale > _timeScaleTarget){
            // With timeScaleDurationToZero at 2, a full slow-down from 1 to 0 takes two real
            // seconds, clamped at 0.
            _currentTimeScale -= Time.unscaledDeltaTime / timeScaleDurationToZero;
            if(_currentTimeScale < 0f){
                _currentTimeScale = 0f;
            }
            updateTimeSacle = true;
        }

        if(updateTimeSacle)
        {
            Time.timeScale = _currentTimeScale;
            _audioMixer.SetFloat(_audioMixerGroupPitchName, _currentTimeScale);
            // Volume maps 0..1 onto -80..0 dB, so half time scale gives -40.
            _audioMixer.SetFloat(_audioMixerGroupVolumeName, Mathf.Lerp(-80f, 0f, _currentTimeScale));
        }

        // The state stays TakePhoto until a capture finishes. _CaptureEnd resets it, so one
        // request yields one shot.
        if (_photoState == PhotoState.TakePhoto)
        {
            // The plating camera gets backdrop compositing; any other camera is captured directly.
            if(_currentCaptureCamera == _platingCaptureCamera.GetCamera()){
                _CapturePhotoWithBackdropInternal();
            }
            else{
                _CapturePhotoInternal(_currentCaptureCamera);
            }
            _photoMaterial.mainTexture = Screenshot;
        }
    }

    private void LateUpdate() {
    }

    public void TakePhotoFromButton ()
    {
        // Ignored while a photo is being taken or shown, so presses cannot overlap.
        if(!IsPresentingPhoto && !IsTakingPhoto)
        {
            if(_stationManager.station.type == StationType.PlatePresentation) {
                _currentCaptureCamera = _platingCaptureCamera.GetCamera();
            }
            else {
                _currentCaptureCamera = _servingCaptureCamera.GetCamera();
            }
            // Touch stays deactivated, with this handler added at top priority, until
            // SetReadyForPutAwayPhoto reactivates it.
            SimplyTouch.Instance.Deactivate();
            SimplyTouch.Instance.AddTouchDelegate(OnTouch, STTouchPriority.MAX);

            _animator.Play("Capture");
            IsTakingPhoto = true;
            IsPresentingPhoto = true;

            if(_trayManager.IsTrashModeActive())
                _trayManager.SetTrashModeActive(false);

            AudioManager.PlayEffect(cameraFlashSound);
        }
    }

    private void SetPlatingCameraFraming() {
        Bounds platingBounds = _platingStation.GetFoodBoundsForCamera();

        // A center at the origin is treated as having no food bounds, so the spinning plate's
        // position is used instead.
        if (platingBounds.center.Approximately(Vector3.zero)) {
            platingBounds.center = _platingStation.plateSwitching.spinningPlate.plateTransform.position;
        }
        _platingCaptureCamera.SetCameraFraming(platingBounds);

        _backdropImage.UpdateTransform();
        _backdropImage.Enable(true);
    }

    /// <summary>
    /// Re-enables touch and lets the next release tap dismiss the photo.
    /// </summary>
    protected void SetReadyForPutAwayPhoto ()
    {
        SimplyTouch.Instance.Reactivate();
        _canPutPhotoAway = true;
    }

    protected void CaptureDropShadow ()
    {
        // When the device filter has passed, no shadow is captured. The flag is also cleared so
        // the backdrop capture skips the blend.
        if (SingleBehaviour<DeviceLockFilterManager>.Instance.disablePhotoDropShadowFilter != null && SingleBehaviour<DeviceLockFilterManager>.Instance.disablePhotoDropShadowFilter.Passed) {
            _didCaptureDropShadow = false;
            return;
        }
            
        if(_currentCaptureCamera == _platingCaptureCamera.GetCamera()){
            _CaptureDropShadow();
        }
    }

    protected void CapturePhoto ()
    {
        // Only sets the state; the capture itself happens in the next Update.
        _photoState = PhotoState.TakePhoto;
    }

    protected void DarkOverlayStart ()
    {
        // Starts the slow-down toward a stopped time scale, halves the music and advances to the
        // next backdrop while hiding it.
        _timeScaleTarget = 0f;
        MusicPlayer.Instance.SetMasterVolume(Game.RestaurantMusicVolume * 0.5f, 4f);
        AudioManager.PlayEffect(polaroidBigAppearSound);

        _backdropImage.NextBackdrop();
        _backdropImage.Enable(false);
    }

    protected void AllowTouchesAgain ()
    {
        // Ends the touch takeover begun in TakePhotoFromButton and allows a new photo.
        SimplyTouch.Instance.RemoveTouchDelegate(OnTouch);
        IsPresentingPhoto = false;
        IsTakingPhoto = false;
    }

    public void DismissPhoto ()
    {
        // Runs once per presented photo: the flag is cleared at once, so repeated taps do nothing.
        if (_canPutPhotoAway) {
            _canPutPhotoAway = false;
            AudioManager.PlayEffect(polaroidBigRemoveSound);
            _animator.Play("PutAway");

            if(_stationManager.station.type == StationType.PlatePresentation || _stationManager.station.type == StationType.Serving)
                Game.Instance.guiManager.SetPhotoButtonEnabled(true, 1f);

            // Update then ramps the time scale back up to 1.
            _timeScaleTarget = 1f;
            MusicPlayer.Instance.SetMasterVolume(Game.RestaurantMusicVolume, 10f);
        }
    }

    public void OnTouch (System.Collections.Generic.List<STTouch> touches)
    {
        if (_canPutPhotoAway) {
            // Only a release tap dismisses the photo.
            STTouch tap = SimplyTouch.FilterTouch(STTouchState.Release, false);
            if (tap != null) {
                DismissPhoto();
            }
        }
        // Cleared on every call, so the touches passed in are consumed whether or not the photo
        // was dismissed.
        touches.Clear();
    }

    public static bool PhotoSavingEnabled()
    {
        // Saving is on by default; only a stored value of 0 turns it off.
        bool saveEnabled = !(PlayerPrefs.HasKey("save_snapshots_enabled") && PlayerPrefs.GetInt("save_snapshots_enabled") == 0);
        return saveEnabled;
    }

    // Utils
    private void _CaptureDropShadow ()
    {
        Game.Instance.cameraManager.SetPhotoCamera(_platingCaptureDropShadowCamera);
        _platingStation.SetForPhoto();
        _shadowManager.SetForPhoto();
        SetPlatingCameraFraming();
        _backdropImage.UpdateTransform();
        // Clears depth only and renders the scene with the drop-shadow replacement shader into a
        // temporary texture.
        _platingCaptureDropShadowCamera.clearFlags = CameraClearFlags.Depth;
        _platingCaptureDropShadowCamera.backgroundColor = new Color(1f, 0f, 0f, 0f);
        RenderTexture shadowRenderTexture = RenderTexture.GetTemporary(ScreenshotWidth, ScreenshotHeight, 32);
        _platingCaptureDropShadowCamera.targetTexture = shadowRenderTexture;
        _platingCaptureDropShadowCamera.RenderWithShader(_dropShadowPostProcessShader, null);
        // ReadPixels copies from the active render texture, so that texture must be set before
        // reading.
        RenderTexture.active = shadowRenderTexture;
        // The previous shadow texture is destroyed before a new one replaces it, so repeated
        // photos do not pile up textures.
        if (_shadowTex != null) {
            Destroy(_shadowTex);
        }
        _shadowTex = new Texture2D(shadowRenderTexture.width, shadowRenderTexture.height, TextureFormat.ARGB32, false);
        _shadowTex.ReadPixels(new Rect(0, 0, _shadowTex.width, _shadowTex.height), 0, 0);
        _shadowTex.Apply();
        // The target is detached before the temporary texture is released, and the photo camera is
        // cleared again.
        _platingCaptureDropShadowCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(shadowRenderTexture);
        Game.Instance.cameraManager.SetPhotoCamera(null);
        _didCaptureDropShadow = true;
    }

    private void _CapturePhotoWithBackdropInternal ()
    {
        _CaptureStart(_currentCaptureCamera);

        RenderTexture renderTexture = RenderTexture.GetTemporary(ScreenshotWidth, ScreenshotHeight, 32);

        // If the drop-shadow step ran, framing was already done there; otherwise it is done here.
        if(!_didCaptureDropShadow){
            SetPlatingCameraFraming();
            _backdropImage.UpdateTransform();
        }

        RenderTexture.active = renderTexture;

        // Order matters: the backdrop renders first, the shadow is blended over it, and then the
        // plating camera renders on top into the same texture.
        _platingCaptureBackgroundCamera.targetTexture = renderTexture;
        _platingCaptureBackgroundCamera.Render();

        if (_didCaptureDropShadow) {
            // The blend material reads the current backdrop as _BackgroundTex, and the slot is
            // emptied after the blit.
            _dropShadowBlitMaterial.SetTexture(_BackgroundTexID, _backdropImage.GetCurrentBackdrop());
            Graphics.Blit(_shadowTex, renderTexture, _dropShadowBlitMaterial);
            _dropShadowBlitMaterial.SetTexture(_BackgroundTexID, null);
        }

        _currentCaptureCamera.targetTexture = renderTexture;
        _currentCaptureCamera.Render();

        RenderTexture.active = renderTexture;
        _screenshot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        _screenshot.Apply();

        if (_watermarkTexture) {
            // The watermark result replaces the screenshot reference that Update puts on the photo
            // material.
            _screenshot = TextureBlitter.Blit(_screenshot, _watermarkTexture, _screenshot.width - _watermarkTexture.width - LogoBorderX, LogoBorderY, true);
        }

        if (PhotoSavingEnabled()) {
            byte[] imageData = _screenshot.EncodeToPNG();
            ImageSaver.SavePngToAlbum(imageData, "Telvelix Kitchen Sushi");
        }

        RenderTexture.ReleaseTemporary(renderTexture);

        _CaptureEnd();
    }

    private void _CapturePhotoInternal (Camera captureCamera)
    {
        // Same flow as the backdrop capture, but without the backdrop or shadow layers.
        _CaptureStart(captureCamera);

        RenderTexture renderTexture = RenderTexture.GetTemporary(ScreenshotWidth, ScreenshotHeight, 32);

        captureCamera.targetTexture = renderTexture;
        captureCamera.Render();

        RenderTexture.active = renderTexture;
        _screenshot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        _screenshot.Apply();

        if (_watermarkTexture) {
            _screenshot = TextureBlitter.Blit(_screenshot, _watermarkTexture, _screenshot.width - _watermarkTexture.width - LogoBorderX, LogoBorderY, true);
        }

        if (PhotoSavingEnabled()) {
            byte[] imageData = _screenshot.EncodeToPNG();
            ImageSaver.SavePngToAlbum(imageData, "Telvelix Kitchen Sushi");
        }

        RenderTexture.ReleaseTemporary(renderTexture);

        _CaptureEnd();
    }

    private void _CaptureStart (Camera captureCamera)
    {
        // Saves the current anti-aliasing so _CaptureEnd can restore it after forcing 8x for the
        // shot.
        _defaultAntiAliasing = QualitySettings.antiAliasing;
        QualitySettings.antiAliasing = 8;

        Game.Instance.cameraManager.SetPhotoCamera(captureCamera);
        _platingStation.SetForPhoto();
        _shadowManager.SetForPhoto();
        Tracking.LogPhotoTaken();
    }

    private void _CaptureEnd ()
    {
        Game.Instance.cameraManager.SetPhotoCamera(null);
        QualitySettings.antiAliasing = _defaultAntiAliasing;
        _platingStation.UnsetForPhoto();

        // Returning to None stops Update from capturing again.
        _photoState = PhotoState.None;
    }

    private enum PhotoState
    {
        None,
        TakePhoto
    }
}
