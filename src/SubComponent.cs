using System;
using UnityEngine;

/// <summary>
/// Plain serializable part of a MasterBehaviour, held in one of its fields. The master sets master
/// and trans (its own transform) and calls Init when registering it, then drives Setup, LateSetup,
/// Tick and LateTick right after its own hooks. All hooks are empty.
/// </summary>
[Serializable]
public class SubComponent
{
    [NonSerialized]
    public MasterBehaviour master;

    [NonSerialized]
    public Transform trans;

    public virtual void Init() {}
    public virtual void Setup() {}
    public virtual void LateSetup() {}
    public virtual void Tick() {}
    public virtual void LateTick() {}
}
