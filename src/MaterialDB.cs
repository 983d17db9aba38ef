using System.Collections.Generic;
using UnityEngine;

// following code has the same functinality with list
// but because it's sooo frequently called (timeline)
// we just keep it
public class MaterialDB {

  private List<Material> _materials;
  private List<int> _ids;

  public MaterialDB(int capacity = 20) {
    _materials = new List<Material>(capacity);
    _ids = new List<int>(capacity);
  }

  /// <summary>
  /// Returns the first match for the id, or null when there is none.
  /// </summary>
  public Material GetMaterial(int id) {
    for (var i = 0; i < _ids.Count; i++) {
      if (_ids[i] == id) {
        return _materials[i];
      }
    }
    return null;
  }

  // you can add without restriction
  public void Add(int id, Material material) {
    // Duplicate ids are stored, but only the earliest one is ever returned.
    _ids.Add(id);
    _materials.Add(material);
  }

  // empty all
  public void Unsetup() {
    if (_ids != null)
      _ids.Clear();
    if (_materials != null)
      _materials.Clear();
  }
}
