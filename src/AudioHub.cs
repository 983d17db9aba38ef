/*
 * Keeps static shortcuts to the current scene's audio hubs. SetRefs takes the restaurant and food
 * hubs and sets up the food audio controller when a Game root exists, and otherwise takes the
 * start-scene hub; UnsetRefs clears the same fields.
 */
using UnityEngine;

public class AudioHub : MonoBehaviour {
    
	public static AudioHubStartScene start;
	public static AudioHubRestaurant restaurant;
    public static AudioHubFood foodHub;

    [Header("Music")]
	public MusicList musicList;

	public static void SetRefs() {
		if (RootBehaviour<Game>.Instance != null) {
            
			// Because of the as casts, a field stays null if the Game's hub is not of that
			// subclass.
			restaurant = RootBehaviour<Game>.Instance.restaurantAudioHub as AudioHubRestaurant;
            foodHub = RootBehaviour<Game>.Instance.foodAudioHub as AudioHubFood;

            RootBehaviour<Game>.Instance.foodAudioController.Setup();

        } else {
			start = RootBehaviour<StartGame>.Instance.startAudioHub;
		}
	}
	
	public static void UnsetRefs() {
		if (RootBehaviour<Game>.Instance != null) {
			restaurant = null;
            foodHub = null;

            RootBehaviour<Game>.Instance.foodAudioController.UnSetup();

        } else {
			start = null;
		}
	}
}
