/*
 * Helper agent whose behavior comes from its required mind and body.
 */
using UnityEngine;
using EvsaLin;

[RequireComponent(typeof(ShopHelperMind))]
[RequireComponent(typeof(PolyNav2DBody))]
public class ShopHelper : Agent  { }
