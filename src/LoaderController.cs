/*
 * Runs a loading screen as a state machine. It fades the two octopus renderers from the last fade
 * colour to black, loads the neighbouring scene asynchronously with activation held back, and
 * waits for the rotation to finish. It then fades back to the last fade colour and lets the scene
 * activate. Update advances the state first and then steps any running fade, which _fadingTime
 * tracks apart from the states, with -1 meaning no fade is running.
 */
using UnityEngine; 
using UnityEngine.SceneManagement;

public class LoaderController : MonoBehaviour
{
    [Header("Octopus")]
    
    public Renderer bodyRenderer;
    public Renderer eyesRenderer;
    public Camera mainCamera;
    public RotateObjects rotateObject;

    [Header("Curves")]
    
    public AnimationCurve fadeInCurve;
    public AnimationCurve fadeOutCurve;

    MaterialPropertyBlock _bodyPropertyBlock;
    MaterialPropertyBlock _eyesPropertyBlock;
    int _colorID;

    /// <summary>
    /// FadingIn and FadingOut wait for this to return to -1 before moving on.
    /// </summary>
    private float _fadingTime = -1f;
    private AnimationCurve _fadingAnimationCurve;
    private float _fadingAnimationDuration;
    private Color _color;
    private Color _startColor;
    private Color _targetColor;

    private enum State
    {
        None,
        FadingIn,
        Loading,
        WaitingForAnimationOutroToFinish,
        FadingOut,
        LoadNextScene,
        LoadedScene,
    }

    private State _state;
    private float _timeInState;
    private AsyncOperation _loadSceneOperation;

    public void Awake()
    {
        _bodyPropertyBlock = new MaterialPropertyBlock();
        _eyesPropertyBlock = new MaterialPropertyBlock();
        _colorID = Shader.PropertyToID("_Color");
        
        // Starting from FadeQuad.lastFadeColor makes the camera background and both renderers
        // match that colour from the first frame.
        _color = FadeQuad.lastFadeColor;
        mainCamera.backgroundColor = _color;
        SetColor();
    }

    public void Start()
    {
        SetState(State.FadingIn);
    }

    public void Update()
    {
        if (_state != State.None)
        {
            UpdateState();
        }

        if (_fadingTime >= 0f)
        {
            _fadingTime += Time.deltaTime;

            // The curve is evaluated at elapsed seconds; once past its duration the colour snaps
            // to the exact target.
            _color = Color.Lerp(_startColor, _targetColor, _fadingAnimationCurve.Evaluate(_fadingTime));

            if (_fadingTime > _fadingAnimationDuration)
            {
                _fadingTime = -1f;
                _color = _targetColor;
            }

            SetColor();
        }
    }

    void SetColor()
    {
        _bodyPropertyBlock.SetColor(_colorID, _color);
        _eyesPropertyBlock.SetColor(_colorID, _color);
        bodyRenderer.SetPropertyBlock(_bodyPropertyBlock);
        eyesRenderer.SetPropertyBlock(_eyesPropertyBlock);
    }

    void UpdateState()
    {
        State nextState = State.None;

        switch (_state)
        {
            case State.FadingIn:

                // _timeInState is 0 only on the first update after SetState, because it grows
                // after the switch, so entry actions run once. FadeTo sets _fadingTime to 0 in
                // this same call, so the check below cannot see -1 that frame.
                if (_timeInState == 0)
                {
                    FadeTo(Color.black, fadeInCurve);
                }

                if (_fadingTime == -1)
                {
                    nextState = State.Loading;
                }
                break;

            case State.Loading:

                if (_timeInState == 0)
                {
                    _loadSceneOperation = LoadFollowingScene();
                    _loadSceneOperation.allowSceneActivation = false;
                }

                // Async loads with activation disabled stop at progress 0.9, so that value means
                // loaded and waiting; the 0.5 s minimum keeps the loader on screen at least that
                // long.
                if (_loadSceneOperation != null && _loadSceneOperation.progress >= 0.9f && _timeInState > 0.5f)
                {
                    nextState = State.WaitingForAnimationOutroToFinish;
                }

                break;

            case State.WaitingForAnimationOutroToFinish:
                
                if (_timeInState == 0)
                {
                    rotateObject.FinishRotation();
                }
                
                if (!rotateObject.enabled)
                {
                    nextState = State.FadingOut;
                }
                
                break;

            case State.FadingOut:

                if (_timeInState == 0)
                {
                    FadeTo(FadeQuad.lastFadeColor, fadeOutCurve);
                }

                if (_fadingTime == -1)
                {
                    nextState = State.LoadNextScene;
                }
                break;

            case State.LoadNextScene:

                // Activation waits 0.1 s after the fade-out ends; LoadedScene has no case, so the
                // machine stays there.
                if (_timeInState >= 0.1f)
                {
                    _loadSceneOperation.allowSceneActivation = true;
                    _loadSceneOperation = null;
                    nextState = State.LoadedScene;
                }
                break;

        }

        _timeInState += Time.deltaTime;

        if (nextState != State.None)
        {
            SetState(nextState);
        }
    }

    AsyncOperation LoadFollowingScene()
    {
        // Example: with active build index 3 this loads 2 when coming from the restaurant and 4
        // otherwise, so build order matters.
        return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + (StartScreenLogic.IsComingFromRestaurant ? -1 : 1));
    }

    void SetState(State state)
    {
        _timeInState = 0;
        _state = state;
    }

    void FadeTo(Color color, AnimationCurve animationCurve)
    {
        // Starting from the current colour lets a new fade continue from wherever the previous one
        // stopped.
        _startColor = _color;
        _targetColor = color;
        _fadingAnimationCurve = animationCurve;
        _fadingAnimationDuration = animationCurve.Duration();
        _fadingTime = 0;
    }
}
