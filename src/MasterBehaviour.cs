using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every scene object driven by the scene's root (see RootBehaviour). The hooks are empty;
/// the root calls them through the Framework* methods, which also drive the sub-components in
/// registration order right after the master's own hook.
/// </summary>
public class MasterBehaviour : MonoBehaviour
{
    // Masters driven by the running root; one created after the root's start joins it in Start.
    internal static List<MasterBehaviour> running;

    [NonSerialized]
    protected List<SubComponent> components = new List<SubComponent>();

    private Transform _trans;

    // 0 not set up, 1 Init done, 2 Setup done, 3 LateSetup done.
    [NonSerialized]
    private int _phase;

    public Transform trans
    {
        get
        {
            if (_trans == null)
            {
                _trans = transform;
            }
            return _trans;
        }
    }

    /// <summary>
    /// Hidden by CameraManager's own field; here it is the camera tagged MainCamera.
    /// </summary>
    public Camera mainCamera
    {
        get { return Camera.main; }
    }

    public virtual void Init() {}
    public virtual void Setup() {}
    public virtual void LateSetup() {}
    public virtual void Tick() {}
    public virtual void LateTick() {}
    public virtual void FixedTick() {}
    public virtual void Unsetup() {}

    /// <summary>
    /// Creates the sub-component when the reference is null, binds it to this master, registers it
    /// and runs its Init. One registered after this master's Setup or LateSetup pass is caught up
    /// at once; one registered during a pass is reached by that pass.
    /// </summary>
    protected T InitSubComponent<T>(ref T component) where T : SubComponent, new()
    {
        if (component == null)
        {
            component = new T();
        }
        component.master = this;
        component.trans = trans;
        if (!components.Contains(component))
        {
            components.Add(component);
            component.Init();
            if (_phase >= 2)
            {
                component.Setup();
            }
            if (_phase >= 3)
            {
                component.LateSetup();
            }
        }
        return component;
    }

    public T InitPublicSubComponent<T>(ref T component) where T : SubComponent, new()
    {
        return InitSubComponent(ref component);
    }

    internal bool IsSetUp
    {
        get { return _phase > 0; }
    }

    internal void FrameworkInit()
    {
        _phase = 1;
        Init();
    }

    internal void FrameworkSetup()
    {
        Setup();
        for (int i = 0; i < components.Count; i++)
        {
            components[i].Setup();
        }
        _phase = 2;
    }

    internal void FrameworkLateSetup()
    {
        LateSetup();
        for (int i = 0; i < components.Count; i++)
        {
            components[i].LateSetup();
        }
        _phase = 3;
    }

    internal void FrameworkTick()
    {
        Tick();
        for (int i = 0; i < components.Count; i++)
        {
            components[i].Tick();
        }
    }

    internal void FrameworkLateTick()
    {
        LateTick();
        for (int i = 0; i < components.Count; i++)
        {
            components[i].LateTick();
        }
    }

    internal void FrameworkFixedTick()
    {
        FixedTick();
    }

    // Unsetup runs once, from the root's teardown or this master's own destruction, whichever
    // comes first.
    internal void FrameworkUnsetup()
    {
        if (_phase > 0)
        {
            _phase = 0;
            Unsetup();
        }
    }

    // A master made after the root's start (e.g. MessyParticles, instantiated during a Setup) is
    // caught up here and ticked from then on.
    private void Start()
    {
        if (_phase == 0 && running != null)
        {
            running.Add(this);
            FrameworkInit();
            FrameworkSetup();
            FrameworkLateSetup();
        }
    }

    private void OnDestroy()
    {
        FrameworkUnsetup();
    }
}
