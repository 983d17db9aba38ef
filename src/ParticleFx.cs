/*
 * Keeps a pool of instances of one particle prefab and reuses them in turn to play or emit effects
 * at given positions. Setup must run first to build the pool. A per-frame call counter drives the
 * pool index, and ResetTimesCalled restarts both the counter and the index.
 */
using System;
using UnityEngine;

[Serializable]
public class ParticleFx
{
    public EffectType effectType;
    public GameObject prefab;
    public int poolAmount = 1;
    private ParticleSystem[] _pool;
    private ParticleSystem.MainModule[] _main;
    private int _index;
    private int _timesCalledThisFrame;
    private float _originalStartSize;

    public void Setup(Transform parent = null)
    {
        _pool = new ParticleSystem[poolAmount];
        _main = new ParticleSystem.MainModule[poolAmount];
        for (int i = 0; i < poolAmount; i++) {
            GameObject newParticle = UnityEngine.Object.Instantiate(prefab, Vector3.zero, prefab.transform.rotation, parent);
            _pool[i] = newParticle.GetComponent<ParticleSystem>();
            _main[i] = _pool[i].main;
            // This start size is the base that the sized Emit scales from.
            _originalStartSize = _main[i].startSizeMultiplier;
        }
    }

    public void Play(Vector3 position)
    {
        _timesCalledThisFrame++;
        // The index never gets ahead of the counter, so every call moves on to the next instance.
        // With three pooled systems, the calls after a reset use 1, 2, 0, 1.
        if(_index < _timesCalledThisFrame)
        {
            _index = (_index + 1) % _pool.Length;
        }

        ParticleSystem particleSys = _pool[_index];
        particleSys.transform.position = position;

        // A system that is already playing is only moved, not restarted.
        if (!particleSys.isPlaying)
            particleSys.Play();
    }

    public void Play(Vector3 position, Quaternion rotation)
    {
        _timesCalledThisFrame++;
        if(_index < _timesCalledThisFrame)
        {
            _index = (_index + 1) % _pool.Length;
        }

        ParticleSystem particleSys = _pool[_index];
        particleSys.transform.SetPositionAndRotation(position, rotation);

        if (!particleSys.isPlaying)
            particleSys.Play();
    }

    public ParticleSystem GetParticleSystem()
    {
        _timesCalledThisFrame++;
        if(_index < _timesCalledThisFrame)
        {
            _index = (_index + 1) % _pool.Length;
        }
        
        return _pool[_index];
    }

    public void Emit(Vector3 position, int count = 1, int poolIndex = 0)
    {
        // Out-of-range indexes are clamped; for example, 5 with a pool of 3 uses index 2.
        poolIndex = Mathf.Clamp(poolIndex, 0, _pool.Length - 1); // Hacky but quick for custom emition and specific particle emition, all particle should be the same quantity
        _pool[poolIndex].transform.position = position;
        _pool[poolIndex].Emit(count);
    }

    public void Emit(Vector3 position, int count, Color color, float size)
    {
        _main[0].startColor = color; // Hacky but quick for custom emition and specific particle emition, all particle should be the same quantity
        // These writes go to the first pooled system and stay until changed again. For example, an
        // original size of 2 with size 1.5 gives 3.
        _main[0].startSizeMultiplier = _originalStartSize * size;
        Emit(position, count);
    }

    public void Emit(ParticleSystem.EmitParams emitParameters, int count, int poolIndex = 0)
    {
        poolIndex = Mathf.Clamp(poolIndex, 0, _pool.Length - 1); // Hacky but quick for custom emition and specific particle emition, all particle should be the same quantity
        _pool[poolIndex].Emit(emitParameters, count);
    }

    public void StopPool()
    {
        for (int i = 0; i < _pool.Length; i++) {
            if(_pool[i].isPlaying)
                _pool[i].Stop();
        }
    }

    public int TimesCalledThisFrame()
    {
        return _timesCalledThisFrame;
    }

    public void ResetTimesCalled()
    {
        // Call this once per frame so the rotation restarts from index 0 and TimesCalledThisFrame
        // counts per frame.
        _timesCalledThisFrame = 0;
        _index = 0;
    }
}
