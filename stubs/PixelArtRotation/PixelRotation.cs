// Stand-in for the PixelArtRotation plug-in's PixelRotation: a sprite drawn rotated by whole
// degrees; nothing is drawn here, so it keeps the angle set.
using UnityEngine;

namespace PixelArtRotation
{
    public class PixelRotation : MonoBehaviour
    {
        [SerializeField] int angle;

        public int Angle
        {
            get { return angle; }
            set { angle = value; }
        }
    }
}
