using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Root of a scene (Game, StartGame). Runs before other scripts: in its Start it runs its own
/// Setup, then Init, Setup and LateSetup on every MasterBehaviour of the scene, active or not,
/// each phase finished for all masters before the next begins, in the scene's order. Each frame it
/// ticks itself and then
/// every active and enabled master; Unsetup runs when it is destroyed.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class RootBehaviour<T> : MonoBehaviour where T : RootBehaviour<T>
{
    private static T _instance;

    [NonSerialized]
    private List<MasterBehaviour> _masters = new List<MasterBehaviour>();

    [NonSerialized]
    private bool _isSetup;

    /// <summary>
    /// The scene's root of this type, or null when the loaded scene has none.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    public virtual void Setup() {}
    public virtual void Tick() {}
    public virtual void Unsetup() {}

    private void Awake()
    {
        _instance = this as T;
    }

    private void Start()
    {
        Setup();

        List<MasterBehaviour> fresh = new List<MasterBehaviour>();
        MasterBehaviour[] found = FindObjectsOfType<MasterBehaviour>(true);
        for (int i = 0; i < found.Length; i++)
        {
            AddMaster(found[i], fresh);
        }

        for (int i = 0; i < fresh.Count; i++)
        {
            fresh[i].FrameworkInit();
        }
        for (int i = 0; i < fresh.Count; i++)
        {
            fresh[i].FrameworkSetup();
        }
        for (int i = 0; i < fresh.Count; i++)
        {
            fresh[i].FrameworkLateSetup();
        }

        MasterBehaviour.running = _masters;
        _isSetup = true;
    }

    // A master kept from an earlier scene is ticked but not set up again.
    private void AddMaster(MasterBehaviour master, List<MasterBehaviour> fresh)
    {
        if (master == null || _masters.Contains(master))
        {
            return;
        }
        _masters.Add(master);
        if (!master.IsSetUp)
        {
            fresh.Add(master);
        }
    }

    private void Update()
    {
        if (!_isSetup)
        {
            return;
        }
        Tick();
        for (int i = 0; i < _masters.Count; i++)
        {
            MasterBehaviour master = _masters[i];
            if (master == null)
            {
                _masters.RemoveAt(i--);
            }
            else if (master.isActiveAndEnabled)
            {
                master.FrameworkTick();
            }
        }
    }

    private void LateUpdate()
    {
        if (!_isSetup)
        {
            return;
        }
        for (int i = 0; i < _masters.Count; i++)
        {
            MasterBehaviour master = _masters[i];
            if (master != null && master.isActiveAndEnabled)
            {
                master.FrameworkLateTick();
            }
        }
    }

    private void FixedUpdate()
    {
        if (!_isSetup)
        {
            return;
        }
        for (int i = 0; i < _masters.Count; i++)
        {
            MasterBehaviour master = _masters[i];
            if (master != null && master.isActiveAndEnabled)
            {
                master.FrameworkFixedTick();
            }
        }
    }

    private void OnDestroy()
    {
        if (_isSetup)
        {
            _isSetup = false;
            if (MasterBehaviour.running == _masters)
            {
                MasterBehaviour.running = null;
            }
            // Masters destroyed in the same teardown may already count as null; they are still
            // unset, once.
            for (int i = 0; i < _masters.Count; i++)
            {
                if (!ReferenceEquals(_masters[i], null))
                {
                    _masters[i].FrameworkUnsetup();
                }
            }
            Unsetup();
        }
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
