using UnityEngine;

public static class GameObjectExtensions {

  // get component that required in target
  // if this gameObject doesn't component T, then will add it
  public static T GetComponentOrCreate<T>(this GameObject go) where T : Component {
    var component = go.GetComponent<T>();
    // Unity's null check also treats a destroyed component as missing.
    if (component == null) {
      component = go.AddComponent<T>();
    }
    return component;
  }

  // for hijack layer
  public static void SetLayerRecursively(this GameObject go, int layer) {
    go.layer = layer;
    var trans = go.transform;
    for (var i = 0; i < trans.childCount; i++) {
      SetLayerRecursively(trans.GetChild(i).gameObject, layer);
    }
  }

}
