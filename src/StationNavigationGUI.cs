/*
 * Base for station navigation widgets: being enabled means the GameObject is active, and the touch
 * queries refuse every touch unless a subclass overrides them.
 */
using UnityEngine;

public class StationNavigationGUI : MasterBehaviour {

  public bool IsEnabled() {
    return gameObject.activeSelf;
  }
  
  public virtual void SetEnabled(bool enabled) {
    gameObject.SetActive(enabled);
  }

  public virtual bool IsInterestedInTouch(STTouch touch) {
    return false;
  }

  public virtual bool SelectStationFromTouch(STTouch touch) {
    return false;
  }

  public virtual bool IsInDragArea(STTouch touch) {
    return false;
  }
  
  public virtual void Reset() {}
}
