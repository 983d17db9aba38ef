using UnityEngine;

/// <summary>
/// Tells how phone-like the screen shape is, so UI can scale for tablets.
/// </summary>
public class AspectManager : MonoBehaviour
{
    public float tabletAspect = 4f / 3f;
    public float phoneAspect = 16f / 9f;

    /// <summary>
    /// 0 for tablet-shaped screens (tabletAspect or squarer), 1 for phone-shaped ones (phoneAspect
    /// or longer), linear in between. Orientation does not matter: 2048x1536 and 1536x2048 both
    /// give 0.
    /// </summary>
    public float GetAspectRangeValue()
    {
        float shortSide = Mathf.Min(Screen.width, Screen.height);
        float longSide = Mathf.Max(Screen.width, Screen.height);
        if (shortSide <= 0f)
        {
            return 1f;
        }

        return Mathf.InverseLerp(tabletAspect, phoneAspect, longSide / shortSide);
    }
}
