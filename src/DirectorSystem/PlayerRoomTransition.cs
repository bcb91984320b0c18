/*
 * Takes the player through a door into another mini scene. Start makes sure the zone is a
 * ZoneDoor, listens to the player variable and begins the transition. Each raised event then
 * checks the player's state. On the first Hidden, the active mini scene is switched to the door's
 * target and the transition is called again. Idle inside the target mini scene ends the direction.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Player/Room Transition")]
    class PlayerRoomTransition : Direction, IGameEventListener
    {
        [HideInInspector] [SerializeField] private ActorVar player;
        [SerializeField] private ZoneVar door;
        /// <summary>
        /// Makes the mini-scene switch happen only once per Start.
        /// </summary>
        private bool m_hasTransitioned = false;

        /// <summary>
        /// Target mini scene, read from the door at Start.
        /// </summary>
        private GameObject toMiniScene;

        public override void Start()
        {
            m_hasTransitioned = false;
            // A zone that is not a ZoneDoor gives null here and ends the direction without any
            // transition.
            ZoneDoor zoneDoor = door.value as ZoneDoor;

            if (zoneDoor == null)
            {
                Debug.Log("PlayerRoomTransition: Targeted zone is not a ZoneDoor and so no room transition will occur.");
                Stop();
                return;
            }

            toMiniScene = zoneDoor.toMiniScene.value;

            player.RegisterListener(this);
            player.value.RoomTransition((ZoneDoor)door.value);
        }

        public override void Stop()
        {
            player.UnregisterListener(this);
            
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            if(player.value == null)
            {
                return;
            }

            // States other than Hidden and Idle are ignored while the transition plays.
            if(player.value.State != ActorStateLibrary.Hidden && player.value.State != ActorStateLibrary.Idle)
            {
                return;
            }

            // Idle counts as finished only once the target mini scene is active, so an Idle before
            // the switch does not stop the direction.
            if(player.value.State == ActorStateLibrary.Idle && MiniSceneManager.ActiveMiniScene == toMiniScene)
            {
                Stop();
                return;
            }

            if(player.value.State == ActorStateLibrary.Hidden && !m_hasTransitioned)
            {
                m_hasTransitioned = true;
                // The old scene is deactivated before the active reference is replaced, so both
                // scenes are never left active.
                MiniSceneManager.ActiveMiniScene.SetActive(false);
                MiniSceneManager.ActiveMiniScene = toMiniScene;
                MiniSceneManager.ActiveMiniScene.SetActive(true);
                // Called a second time once the player is in the new mini scene.
                player.value.RoomTransition((ZoneDoor)door.value);
            }
        }
    }
}
