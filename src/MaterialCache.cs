using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maps each shared material to one private copy, so property changes reach only renderers cached
/// here.
/// </summary>
public class MaterialCache {

  private List<MaterialCacheEntry> _materials;

  public delegate void ForEachDelegate(Material material);

  public MaterialCache() {
    _materials = new List<MaterialCacheEntry>();
  }

  public Material Get(Material sharedMaterial) {
    // Linear search, so each lookup costs grow with the number of entries.
    for (var i = 0; i < _materials.Count; i++) {
      var e = _materials[i];
      if (e.sharedMaterial == sharedMaterial) {
        return e.materialInstance;
      }
    }
    // Each distinct shared material is copied only once, however many renderers use it.
    var newEntry = new MaterialCacheEntry(sharedMaterial);
    _materials.Add(newEntry);
    return newEntry.materialInstance;
  }

  /// <summary>
  /// Reverse lookup from a copy to its source; null if the material is not a copy held here.
  /// </summary>
  public Material GetShared(Material cachedMaterial) {
    for (var i = 0; i < _materials.Count; i++) {
      if (_materials[i].materialInstance == cachedMaterial) {
        return _materials[i].sharedMaterial;
      }
    }
    return null;
  }

  // must call before any SetFloat, SetColor, or SetInt invoked
  // the cache will keep shared material reference
  // if we change method to per frame (like caching when doing update)
  // we need to make a way to override cache or clearing old cache
  public void CacheRenderers(Transform transform) {
    // Inactive children are skipped, since includeInactive is not passed.
    var renderers = transform.GetComponentsInChildren<Renderer>();
    for (var i = 0; i < renderers.Length; i++) {
      var r = renderers[i];
      // Only the first material slot of each renderer is replaced.
      r.sharedMaterial = Get(r.sharedMaterial);
    }
  }

  // if delegate define something like m => m.SetFloat(id, value)
  // it properly create a new delegate for every SetFloat(int id, float value) call
  // it even has a somewhat profiling hit
  // so better to avoid this method for frequently called method
  public void ForEachMaterial(ForEachDelegate action) {
    for (var i = 0; i < _materials.Count; i++) {
      action(_materials[i].materialInstance);
    }
  }

  // use for clearing material instances
  public void Destroy() {
    // Copies are destroyed at once; renderers cached earlier still point at them.
    for (var i = 0; i < _materials.Count; i++) {
      _materials[i].Destroy();
    }
    _materials.Clear();
  }

  // invoke SetInt on cached material
  // note: id <=> property
  public void SetInt(int id, int value) {
    for (var i = 0; i < _materials.Count; i++) {
      _materials[i].materialInstance.SetInt(id, value);
    }
  }

  public void SetInt(string id, int value) {
    // Every string overload looks up the property id on each call; the int overloads avoid that in
    // hot paths.
    SetInt(Shader.PropertyToID(id), value);
  }

  // invoke SetFloat on cached material
  // note: id <=> property
  public void SetFloat(int id, float value) {
    for (var i = 0; i < _materials.Count; i++) {
      _materials[i].materialInstance.SetFloat(id, value);
    }
  }

  public void SetFloat(string id, float value) {
    SetFloat(Shader.PropertyToID(id), value);
  }

  // get first float material property
  // in overall I think this should be not used
  // cause it only reflect the 1stmat
  public float GetFloat(int id) {
    // Reads only the first entry; returns 0 when the cache is empty.
    for (var i = 0; i < _materials.Count; i++) {
      return _materials[i].materialInstance.GetFloat(id);
    }
    return 0.0f;
  }

  public float GetFloat(string id) {
    return GetFloat(Shader.PropertyToID(id));
  }

  // invoke SetVector on cached material
  // note: id <=> property
  public void SetVector(int id, Vector4 value) {
    for (var i = 0; i < _materials.Count; i++) {
      _materials[i].materialInstance.SetVector(id, value);
    }
  }

  public void SetVector(string id, Vector4 vector4) {
    SetVector(Shader.PropertyToID(id), vector4);
  }

  // invoke SetColor on cached material
  // note: id <=> property
  public void SetColor(int id, Color color) {
    for (var i = 0; i < _materials.Count; i++) {
      _materials[i].materialInstance.SetColor(id, color);
    }
  }

  /// <summary>
  /// Color32 converts implicitly to Color for SetColor.
  /// </summary>
  public void SetColor(int id, Color32 color) {
    for (var i = 0; i < _materials.Count; i++) {
      _materials[i].materialInstance.SetColor(id, color);
    }
  }

  public void SetTexture(int id, Texture2D texture2D) {
    for (var i = 0; i < _materials.Count; i++) {
      _materials[i].materialInstance.SetTexture(id, texture2D);
    }
  }

  // nested class for caching
  private class MaterialCacheEntry {
    public Material sharedMaterial;
    public Material materialInstance;

    public MaterialCacheEntry(Material sharedMaterial) {
      this.sharedMaterial = sharedMaterial;
      this.materialInstance = new Material(sharedMaterial);
    }

    public void Destroy() {
      sharedMaterial = null;
      Object.DestroyImmediate(materialInstance);
    }
  }
}
