/*
 * Platform controller with no setup step that reports itself initialized from the start.
 */
using UnityEngine;

namespace EvsaLin.Platforms
{
    public class DRMFreeManager : IPlatformController
    {
        public bool Initialized {
            get { return true; }
        }
    }
}
