/*
 * Wraps a particle system instance and its child systems. It recolours them while keeping each
 * one's original opacity, and throttles how often emits go through. The constructor caches the
 * systems and their start alphas, which SetColor and Emit rely on.
 */
using UnityEngine;

public class ToolParticleSystem
{
    public int maxFrameInterval = 30;
    public int maxEmitCountPerInterval = 1;

    private ParticleSystem _particleSystem;
    private ParticleSystem[] _subParticlesSystem;
    private float[] _originalOpacities;

    private int _emitCount = 0;
    private int _lastEmitedFrameCount = -1;

    public GameObject originalPrefab { get; private set; }

    public ToolParticleSystem(ParticleSystem particleParentInstance, GameObject originalPrefab)
    {
        this.originalPrefab = originalPrefab;
        _particleSystem = particleParentInstance;
        // GetComponentsInChildren includes the parent itself, so the parent is also recoloured and
        // emitted.
        _subParticlesSystem = _particleSystem.GetComponentsInChildren<ParticleSystem>();
        _originalOpacities = new float[_subParticlesSystem.Length];

        for (int i = 0; i < _subParticlesSystem.Length; i++) {
            _originalOpacities[i] = _subParticlesSystem[i].startColor.a;
        }
    }

    public void SetColor(Color color)
    {
        for (int i = 0; i < _subParticlesSystem.Length; i++) {
            // Only RGB comes from the caller; a system with alpha 0.4, for example, stays at 0.4
            // whatever colour is passed.
            color.a = _originalOpacities[i];
            _subParticlesSystem[i].startColor = color;
        }
    }

    public void SetPosition(Vector3 position)
    {
        _particleSystem.transform.position = position;
    }

    public Vector3 GetPosition()
    {
        return _particleSystem.transform.position;
    }

    public bool isPlaying { get { return _particleSystem.isPlaying; } }

    public void Stop()
    {
        _particleSystem.Stop();
    }

    public void Play ()
    {
        _particleSystem.Play();
    }

    /// <summary>
    /// This Emit on the parent of the particle system call emit on all children
    /// </summary>
    /// <param name="count"></param>
    public void Emit (int count = 1)
    {
        // Once the running count exceeds maxEmitCountPerInterval, emits are dropped until 10
        // frames after the last one that went through, and then the count restarts. With the
        // default of 1, two single emits go through and a third within 10 frames is dropped.
        if (_emitCount > maxEmitCountPerInterval) {
            if (Mathf.Abs(_lastEmitedFrameCount - Time.frameCount) < 10)
                return;
            else 
                _emitCount = 0;
        }
        _lastEmitedFrameCount = Time.frameCount;
        _emitCount += count;
        for (int i = 0; i < _subParticlesSystem.Length; i++) {
            _subParticlesSystem[i].Emit(count);
        }
    }
}
