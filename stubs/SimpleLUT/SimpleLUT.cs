// Stand-in for DigitalRuby's SimpleLUT camera effect: blends the picture towards a colour
// lookup table by Amount (0 off, 1 full). Nothing is drawn; it keeps the amount and the table
// that Convert last took.
using UnityEngine;

namespace DigitalRuby.SimpleLUT
{
    public class SimpleLUT : MonoBehaviour
    {
        [Range(0f, 1f)]
        public float Amount = 1f;

        Texture2D lookupTexture;

        /// <summary>Takes lut as the lookup table in use (the effect turns it into its 3D table).</summary>
        public void Convert(Texture2D lut)
        {
            lookupTexture = lut;
        }
    }
}
