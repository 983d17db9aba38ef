/*
 * Extends the audio hub with inspector-assigned groups of food sounds: collisions, and handling
 * such as throwing, cutting by texture, picking up and putting back by size.
 */
using System;
using UnityEngine;

public class AudioHubFood : AudioHub {

    public FoodCollide foodCollideEffects;
    /// <summary>
    /// Serializable lets Unity show and save this nested group in the inspector.
    /// </summary>
    [Serializable]
    public class FoodCollide {
        public SAEffect NormalSmall;
    }


    public FoodActions foodActionsEffects;
    [Serializable]
    public class FoodActions {
        public SAEffect foodThrown;

        [Space(10)]
        public SAEffect cutSquishy;
        public SAEffect cutLayered;
        public SAEffect cutDry;

        public SAEffect foodPickedUp;

        [Space(10)]
        public SAEffect foodPutBackSmall;
        public SAEffect foodPutBackMedium;
        public SAEffect foodPutBackLarge;
    }

}
