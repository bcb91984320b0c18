/*
 * Loads a scene chosen from a map location and a visit index through SceneLoadManager. GetSceneID
 * asks the location for its scene at the chosen stage, falling back along Chapter, Carriage,
 * Location, Main when a name is null or whitespace. Start does not call Stop after the load
 * request.
 */
namespace DirectorSystem
{
    using Fentafen;
    using Scenes;
    using System;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    [CreateDirectionMenu("Scenes/Switch Map Location")]
    class SwitchMapLocation : Direction
    {
        [SerializeField] private MapLocationRef m_MapLocation;
        [SerializeField] private IntRef m_VisitIndex;
        [SerializeField] private Stages m_Stage = Stages.Chapter;

        public override void Start()
        {
            string scene = GetSceneID();
            Debug.Log("SwitchMapLocation Direction will load scene: " + scene);
            SceneLoadManager.Instance.LoadScene(scene);
        }

        private string GetSceneID()
        {
            var loc = m_MapLocation.value;
            // A null location yields null as the scene name.
            if (loc != null)
            {
                switch (m_Stage)
                {
                    case Stages.Revival:
                        // Revival has no fallback: its result is returned as is, even if blank.
                        return loc.GetRevivalScene(m_VisitIndex);

                    default:
                        // All four names are fetched up front so the fallback chain below can test
                        // them in turn.
                        string chapter = loc.GetChapterScene(m_VisitIndex),
                            carriage = loc.GetCarriageScene(m_VisitIndex),
                            locn = loc.GetLocationScene(m_VisitIndex),
                            main = loc.GetMainScene(m_VisitIndex);
                        switch (m_Stage)
                        {
                            // Example: with m_Stage Chapter, a blank chapter and carriage set to a
                            // name, that carriage name is returned.
                            case Stages.Chapter:
                                if (!String.IsNullOrWhiteSpace(chapter))
                                    return chapter;
                                goto case Stages.Carriage;
                            
                            case Stages.Carriage:
                                if (!String.IsNullOrWhiteSpace(carriage))
                                    return carriage;
                                goto case Stages.Location;
                            
                            case Stages.Location:
                                if (!String.IsNullOrWhiteSpace(locn))
                                    return locn;
                                goto case Stages.Main;
                            
                            // Main is the end of the chain and is returned even when blank.
                            case Stages.Main:
                                return main;

                            default:
                                // Only reached for a stage value that names none of the cases.
                                return null;
                        }
                }
            }
            else
                return null;
        }

        /// <summary>
        /// The fallback order in GetSceneID is not the numeric order here, since Carriage is tried
        /// before Location.
        /// </summary>
        private enum Stages
        {
            Chapter = -1,
            Location = 0,
            Carriage = 1,
            Main = 2,
            Revival = 3,
        }
    }
}
