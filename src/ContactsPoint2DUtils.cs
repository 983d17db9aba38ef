/*
 * Holds a shared one-element ContactPoint2D array for callers to reuse.
 */
using UnityEngine;

public static class ContactsPoint2DUtils {
  public static ContactPoint2D[] contactPoints = new ContactPoint2D[1];
}
