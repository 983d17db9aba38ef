using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroController : MonoBehaviour
{
    private string nextScene = "Start";
    private bool _waitingForVideo;
    public ShaderVariantCollection variantsCollection;

    void Awake()
    {
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;
        QualitySettings.antiAliasing = 0;
        GL.Clear(false, true, Color.white);
    }

    void Start()
    {
        string movieName;
        // Either dimension reaching a tier picks that clip. For example, 1280x720 gets the High
        // clip from its width.
        if (Screen.height >= 1080 || Screen.width >= 1920)
        {
            movieName = "Intro_HD.mp4";
        }
        else if (Screen.height >= 845 || Screen.width >= 1280)
        {
            movieName = "Intro_High.mp4";
        }
        else if (Screen.height >= 580 || Screen.width >= 960)
        {
            movieName = "Intro_Med.mp4";
        }
        else
        {
            movieName = "Intro_Low.mp4";
        }

        _waitingForVideo = false;
        LogHandler.Init();
        StartCoroutine(PlayMovie(movieName));
    }

    IEnumerator PlayMovie(string clipName)
    {
        // Waits a few frames before starting the video so the first frames can be presented.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        _waitingForVideo = true;

        // PlayIntroMovie may pause the app while the video plays, so resuming with the flag set
        // loads the next scene instead of the load below.
        MelreDor.Facade.PlayIntroMovie(clipName);

        yield return new WaitForEndOfFrame();

        if (_waitingForVideo)
        {
            LoadNextScene();
        }
    }

    void OnApplicationPause(bool pause)
    {
        if (_waitingForVideo && pause == false)
        {
            LoadNextScene();
        }
    }

    /// <summary>
    /// Shader warm-up, a forced GC and a clear to white all happen before the synchronous scene
    /// load. Clearing the flag first keeps the resume and the coroutine from both loading.
    /// </summary>
    private void LoadNextScene()
    {
        _waitingForVideo = false;

        if (variantsCollection != null)
        {
            variantsCollection.WarmUp();
        }

        MelreDor.Facade.OnApplicationStart();
        System.GC.Collect();
        GL.Clear(false, true, Color.white);
        SceneManager.LoadScene(nextScene);
    }
}
