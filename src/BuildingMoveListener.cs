/*
 * Plays sounds when the player lifts or drops a building by firing MasterAudio custom events at
 * the input position. Handlers subscribe to the static PlayfieldPlayerController events in Awake
 * and unsubscribe in OnDestroy, so destroyed listeners stop receiving them.
 */
using DarkTonic.MasterAudio;
using UnityEngine;


public class BuildingMoveListener : MonoBehaviour
    {
        private void Awake()
        {
            PlayfieldPlayerController.BuildingIsDropped += BuildingIsDropped;
            PlayfieldPlayerController.BuildingIsLifted += BuildingIsLifted;
        }

        private void OnDestroy()
        {
            PlayfieldPlayerController.BuildingIsDropped -= BuildingIsDropped;
            PlayfieldPlayerController.BuildingIsLifted -= BuildingIsLifted;
        }

        public void BuildingIsLifted(Vector3 inputPosition)
        {
            MasterAudio.FireCustomEvent("BuildingLifted", inputPosition);
        }

        public void BuildingIsDropped(Vector3 inputPosition)
        {
            MasterAudio.FireCustomEvent("BuildingDropped", inputPosition);
        }

    }
