// Stand-in for the game's zone system, which can't be had here: the world's 64 m zones, which of
// them are generated, the location types and the saved sites (location instances) in their zones,
// with the generation, counting and spawning of sites that the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    const float ZoneSize = 64f;

    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public float m_waterLevel = 30f;

    /// <summary>
    /// The saved sites, one per zone at most.
    /// </summary>
    public Dictionary<(int x, int y), LocationInstance> m_locationInstances = new Dictionary<(int x, int y), LocationInstance>();

    /// <summary>
    /// Host part: the zones the save has already generated.
    /// </summary>
    public HashSet<(int x, int y)> m_generatedZones = new HashSet<(int x, int y)>();

    public class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea;
        public int m_quantity;
        public float m_minDistanceFromCenter;
        public float m_maxDistanceFromCenter;
        public float m_minDistance;
        public float m_maxDistance;
        public float m_minAltitude;
        public float m_maxAltitude;
        public float m_minDistanceFromSimilar;
        public bool m_inForest;
        public float m_minTerrainDelta;
        public float m_maxTerrainDelta;
        public bool m_surroundCheckVegetation;
        public bool m_unique;
    }

    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    public enum SpawnMode
    {
        Client,
        Full,
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The world's load. The host lays the saved sites and generated zones in before it, so there
    /// is nothing more to read; the plug-in hooks its end.
    /// </summary>
    public void Load()
    {
    }

    /// <summary>
    /// The zone holding the point: zone ix spans ix * 64 up to ix * 64 + 64.
    /// </summary>
    public static (int x, int y) GetZone(Vector3 point)
    {
        return ((int)Math.Floor(point.x / ZoneSize), (int)Math.Floor(point.z / ZoneSize));
    }

    public bool IsZoneGenerated((int x, int y) zone)
    {
        return m_generatedZones.Contains(zone);
    }

    public void RegisterLocation(ZoneLocation location, Vector3 position, bool generated)
    {
        m_locationInstances[GetZone(position)] = new LocationInstance
        {
            m_location = location,
            m_position = position,
            m_placed = generated,
        };
    }

    public int CountNrOfLocation(ZoneLocation location)
    {
        return m_locationInstances.Values.Count(i => i.m_location.m_prefabName == location.m_prefabName);
    }

    /// <summary>
    /// Registers unplaced sites of the location at random points of its distance ring until its
    /// quantity is reached or the tries run out. A point is taken only in a zone that is not
    /// generated and holds no site, in the location's biome and altitude above the water, and at
    /// least m_minDistanceFromSimilar from sites of the same type. The same world gives the same
    /// sites.
    /// </summary>
    public IEnumerator GenerateLocationsTimeSliced(ZoneLocation location, Stopwatch timeSliceStopwatch, ZPackage iterationsPkg)
    {
        System.Random random = new System.Random(location.m_prefabName.Length);
        int count = CountNrOfLocation(location);
        for (int tries = 0; tries < 20000 && count < location.m_quantity; tries++)
        {
            double angle = random.NextDouble() * 2.0 * Math.PI;
            double distance = location.m_minDistance + random.NextDouble() * (location.m_maxDistance - location.m_minDistance);
            Vector3 point = new Vector3((float)(Math.Cos(angle) * distance), 0f, (float)(Math.Sin(angle) * distance));
            (int x, int y) zone = GetZone(point);
            if (IsZoneGenerated(zone) || m_locationInstances.ContainsKey(zone))
            {
                continue;
            }
            point.y = WorldGenerator.instance.GetHeight(point.x, point.z);
            float altitude = point.y - m_waterLevel;
            if ((WorldGenerator.instance.GetBiome(point) & location.m_biome) == 0 ||
                altitude < location.m_minAltitude || altitude > location.m_maxAltitude)
            {
                continue;
            }
            if (m_locationInstances.Values.Any(i => i.m_location.m_prefabName == location.m_prefabName &&
                Vector2.Distance(new Vector2(i.m_position.x, i.m_position.z), new Vector2(point.x, point.z)) < location.m_minDistanceFromSimilar))
            {
                continue;
            }
            RegisterLocation(location, point, false);
            count++;
            yield return null;
        }
    }

    /// <summary>
    /// Builds the site in the world: a GameObject named after the prefab, at the position, holding
    /// a Location.
    /// </summary>
    public GameObject SpawnLocation(ZoneLocation location, int seed, Vector3 position, Quaternion rotation, SpawnMode mode, List<GameObject> spawnedGhostObjects, bool spawnNow)
    {
        GameObject site = new GameObject(location.m_prefabName + "(Clone)");
        site.transform.position = position;
        site.AddComponent<Location>();
        return site;
    }

    /// <summary>
    /// The terrain height where the zone is generated, else 0: no ground is loaded there.
    /// </summary>
    public float GetGroundHeight(Vector3 point)
    {
        return m_generatedZones.Contains(GetZone(point)) ? WorldGenerator.instance.GetHeight(point.x, point.z) : 0f;
    }
}
