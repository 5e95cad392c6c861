/*
 * Moves a group of dummy villagers along fixed waypoint paths during a cutscene. Init binds each
 * villager's Agent to the shared AgentSystem and gives every entry the group's endLookTarget. Play
 * then starts each villager after its own delay and walks it waypoint by waypoint, using one
 * PositionChecker per leg, before turning it toward the end target. Init has to run before Play.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class EndSceneVillagerAnimation : MonoBehaviour
{
    [System.Serializable]
    public class VillagerAnimation
    {
        public DummyMind villager;
        public List<Vector3> path;
        public float delay;

        [HideInInspector]
        public Transform endTarget;

        /// <summary>
        /// The next waypoint to walk to; it advances each time a PositionChecker is created.
        /// </summary>
        private int index;

        public void Draw()
        {
            if (path != null)
            {
                // Expects path to hold at least one point.
                Gizmos.DrawLine(villager.transform.position, path[0]);
                
                for (int i = 0; i < path.Count-1; i++)
                {
                    Gizmos.DrawLine(path[i], path[i+1]);
                }
            }
        }

        public void Play()
        {
            index = 0;

            // After the delay, the villager heads to path[0], and the checker, with a 1-unit
            // radius, calls PlayNextMovement on arrival.
            DOVirtual.DelayedCall(delay, delegate {
                villager.Owner.Body().MoveTo(path[index]);
                PositionChecker checker = TutorialChecker.Create<PositionChecker>(villager.gameObject, PlayNextMovement);
                checker.Init(path[index++], 1f);
            });
        }

        private void LookToEndTarget()
        {
            villager.VisitorAnimations.LookTo(endTarget.position);
        }

        public void Init(AgentSystem agentSystem)
        {
            index = 0;

            Agent modifyAgent = villager.GetComponent<Agent>();
            modifyAgent.Init(agentSystem, null, null);
            villager.Init(modifyAgent);
        }

        private void PlayNextMovement()
        {
            // Past the last waypoint the villager stops moving and looks at endTarget.
            if (index < path.Count)
            {
                villager.Owner.Body().MoveTo(path[index]);
                villager.VisitorAnimations.LookTo(path[index], false);
                PositionChecker checker = TutorialChecker.Create<PositionChecker>(villager.gameObject, PlayNextMovement);
                checker.Init(path[index++], 1f);
            }
            else
            {
                LookToEndTarget();
            }
        }
    }

    public List<VillagerAnimation> animations;

    [HideInInspector]
    public AgentSystem agentSystem;

    public Transform endLookTarget;

    public void Init()
    {
        if (animations != null)
        {
            for (int i = 0; i < animations.Count; i++)
            {
                animations[i].Init(agentSystem);
                animations[i].endTarget = endLookTarget;
            }
        }
    }

    public void Play()
    {
        if (animations != null)
        {
            for (int i = 0; i < animations.Count; i++)
            {
                animations[i].Play();
            }
        }
    }
}
