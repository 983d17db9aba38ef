/*
 * Sets the animator's `SkipIntro` bool on start when `StartScreenLogic` reports a return from the
 * restaurant.
 */
using UnityEngine;
public class StartLogo : MonoBehaviour
{
    public Animator animator;

    void Start()
    {
        var skipProperty = Animator.StringToHash("SkipIntro");
        var skipTrigger = Animator.StringToHash("SkipIntroTrigger");
        
        if (StartScreenLogic.IsComingFromRestaurant)
        {
            animator.SetBool(skipProperty, true);
        }
    }
}
