/*
 * Spawns clouds that drift across a spawn box set in local coordinates around this object, four at
 * start. If the wind is None, a random direction is drawn once and kept. For each cloud, the
 * direction picks start and end points on opposite sides or corners of the box. A random prefab is
 * placed at the start, parented here and sent to the end over moveTime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VillageCloudGenerator : MonoBehaviour
{
    /// <summary>
    /// None means no fixed direction, so a random one is picked at generation.
    /// </summary>
    public enum WindDirection { North, South, West, East, Northwest, Northeast, Southwest, Southeast, None }

    public List<GameObject> posibleClouds;
    
    private List<GameObject> generatedClouds;

    /// <summary>
    /// The bounds are integers, so the /8 and /2 offsets use integer division, and integer
    /// Random.Range excludes the max: a box from 0 to 80 starts diagonal clouds at x 0 to 9.
    /// </summary>
    public int maxSpawnY;
    public int minSpawnY;
    public int maxSpawnX;
    public int minSpawnX;
    public WindDirection windDirection;
    /// <summary>
    /// Sets how far the end point may drift up or down from the start height, as a fraction of the
    /// box width for East and its height for West; 0.5 on a 100-wide box allows ±50, even outside
    /// the box.
    /// </summary>
    public float horizontalMovemmentPercentVariance = 0.5f;
    public float moveTime = 80f;

    public void Start()
    {
        GenerateCloudsWithRandomWind(4);
    }

    public void GenerateCloudsWithRandomWind(int numberOfClouds)
    {
        // A new list replaces the old one, so clouds from an earlier call drop out of what
        // DestroyClouds removes.
        generatedClouds = new List<GameObject>();
        // The drawn direction is written back into windDirection, so later calls reuse it.
        if(windDirection == WindDirection.None)
        {
            // The random pick can return None itself, so it is drawn again until a direction comes
            // up.
            do
            {
                windDirection = GetRandomEnum<WindDirection>();
            } while (windDirection == WindDirection.None);
        }

        for(int i = 0; i < numberOfClouds; i++)
        {
            //Start Point and End Point Calcule
            var startPoint = Vector3.zero;
            var endPoint = Vector3.zero;
            switch (windDirection)
            {
                case WindDirection.East:
                    // East starts on the left edge at a whole-number height; the end height comes
                    // from a float range, which includes both ends.
                    startPoint = new Vector3(minSpawnX, UnityEngine.Random.Range(minSpawnY, maxSpawnY));
                    endPoint = new Vector3(maxSpawnX, UnityEngine.Random.Range(startPoint.y - (maxSpawnX - minSpawnX) * horizontalMovemmentPercentVariance, startPoint.y + (maxSpawnX - minSpawnX) * horizontalMovemmentPercentVariance));
                    break;
                case WindDirection.North:
                    // North and South cross between the bottom and top edges at independent random
                    // x, so clouds can drift sideways.
                    startPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, maxSpawnX), minSpawnY);
                    endPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, maxSpawnX), maxSpawnY);
                    break;
                case WindDirection.Northeast:
                    // Diagonal starts and ends fall in strips one eighth of the box wide at the
                    // matching corners: with x from 0 to 80, Northeast ends at x 70 to 79.
                    startPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, minSpawnX + (maxSpawnX - minSpawnX) / 8), UnityEngine.Random.Range(minSpawnY, minSpawnY + (maxSpawnY - minSpawnY) / 8));
                    endPoint = new Vector3(UnityEngine.Random.Range(maxSpawnX - (maxSpawnX - minSpawnX) / 8, maxSpawnX), UnityEngine.Random.Range(maxSpawnY - (maxSpawnY - minSpawnY) / 8, maxSpawnY));
                    break;
                case WindDirection.Northwest:
                    startPoint = new Vector3(UnityEngine.Random.Range(maxSpawnX - (maxSpawnX - minSpawnX) / 8, maxSpawnX), UnityEngine.Random.Range(minSpawnY, minSpawnY + (maxSpawnY - minSpawnY) / 8));
                    // Northwest ends anywhere in the left half and upper half of the box rather
                    // than in a corner strip.
                    endPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, maxSpawnX - (maxSpawnX - minSpawnX) / 2), UnityEngine.Random.Range(minSpawnY + (maxSpawnY - minSpawnY) / 2, maxSpawnY));
                    break;
                case WindDirection.South:
                    startPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, maxSpawnX), maxSpawnY);
                    endPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, maxSpawnX), minSpawnY);
                    break;
                case WindDirection.Southeast:
                    startPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, minSpawnX + (maxSpawnX - minSpawnX) / 8), UnityEngine.Random.Range(maxSpawnY - (maxSpawnY - minSpawnY) / 8, maxSpawnY));
                    endPoint = new Vector3(UnityEngine.Random.Range(maxSpawnX - (maxSpawnX - minSpawnX) / 8, maxSpawnX), UnityEngine.Random.Range(minSpawnY, minSpawnY + (maxSpawnY - minSpawnY) / 8));
                    break;
                case WindDirection.Southwest:
                    startPoint = new Vector3(UnityEngine.Random.Range(maxSpawnX - (maxSpawnX - minSpawnX) / 8, maxSpawnX), UnityEngine.Random.Range(maxSpawnY - (maxSpawnY - minSpawnY) / 8, maxSpawnY));
                    endPoint = new Vector3(UnityEngine.Random.Range(minSpawnX, minSpawnX + (maxSpawnX - minSpawnX) / 8), UnityEngine.Random.Range(minSpawnY, minSpawnY + (maxSpawnY - minSpawnY) / 8));
                    break;
                case WindDirection.West:
                    startPoint = new Vector3(maxSpawnX, UnityEngine.Random.Range(minSpawnY, maxSpawnY));
                    endPoint = new Vector3(minSpawnX, UnityEngine.Random.Range(startPoint.y - (maxSpawnY - minSpawnY) * horizontalMovemmentPercentVariance, startPoint.y + (maxSpawnY - minSpawnY) * horizontalMovemmentPercentVariance));
                    break;
            }

            // Points are relative to this object, so they are offset by its position, matching the
            // box drawn around it.
            var cloudObject = Instantiate(posibleClouds[UnityEngine.Random.Range(0, posibleClouds.Count)], startPoint + transform.position, Quaternion.identity);
            // SetParent keeps the world position, and the end point is in world space, so moving
            // this object later leaves the target where it is.
            cloudObject.transform.SetParent(gameObject.transform);
            // Every prefab in posibleClouds needs a VillageCloud component.
            cloudObject.GetComponent<VillageCloud>().StartMove(endPoint + transform.position, moveTime);
            generatedClouds.Add(cloudObject);
        }
    }

    public void DestroyClouds()
    {
        foreach (var cloud in generatedClouds)
        {
            Destroy(cloud);
        }
        generatedClouds.Clear();
    }

    /// <summary>
    /// Picks evenly among all declared values; the integer upper bound is exclusive, so each index
    /// from 0 to Length-1 can come up.
    /// </summary>
    public static T GetRandomEnum<T>()
    {
        var A = Enum.GetValues(typeof(T));
        var V = (T)A.GetValue(UnityEngine.Random.Range(0, A.Length));
        return V;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        Rect rectangle = new Rect(minSpawnX, minSpawnY, maxSpawnX - minSpawnX, maxSpawnY - minSpawnY);
        Gizmos.DrawLine(new Vector3(rectangle.x + transform.position.x, rectangle.y + transform.position.y), new Vector3(rectangle.x + transform.position.x, rectangle.y + rectangle.height + transform.position.y));
        Gizmos.DrawLine(new Vector3(rectangle.x + transform.position.x, rectangle.y + rectangle.height + transform.position.y), new Vector3(rectangle.x + rectangle.width + transform.position.x, rectangle.y + rectangle.height + transform.position.y));
        Gizmos.DrawLine(new Vector3(rectangle.x + rectangle.width + transform.position.x, rectangle.y + rectangle.height + transform.position.y), new Vector3(rectangle.x + rectangle.width + transform.position.x, rectangle.y + transform.position.y));
        // The four lines trace the left, top, right and bottom edges in turn.
        Gizmos.DrawLine(new Vector3(rectangle.x + transform.position.x, rectangle.y + transform.position.y), new Vector3(rectangle.x + rectangle.width + transform.position.x, rectangle.y + transform.position.y));
    }
}
