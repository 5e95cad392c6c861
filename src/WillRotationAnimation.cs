/*
 * Holds a PixelRotation reference set in the inspector and nothing else.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PixelArtRotation;

public class WillRotationAnimation : MonoBehaviour
{
	public PixelRotation willRotation;
}
