// Stand-in for the game's own classes that the plug-in reads and patches, which can't be had here:
// the item and prefab databases, offering bowls, characters, localization, networking, terrain and
// the world's sites and player pieces. Each does the plain work that the plug-in relies on; the
// content (items, altars, bosses) comes from the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    /// <summary>
    /// Host part: the item prefabs.
    /// </summary>
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(item => item.name == name);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>
    /// Host part: the prefabs of the scene.
    /// </summary>
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetPrefab(string name)
    {
        return m_prefabs.Find(prefab => prefab.name == name);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class OfferingBowl : MonoBehaviour
{
    public ItemDrop m_bossItem;
    public int m_bossItems;
    public GameObject m_bossPrefab;
    public string m_useItemText = string.Empty;

    /// <summary>
    /// The bowl has nothing of its own to set up here; the plug-in hooks it.
    /// </summary>
    private void Awake()
    {
    }

    /// <summary>
    /// The bowl's own text: its name and its use text, localized.
    /// </summary>
    public string GetHoverText()
    {
        string text = name + "\n[E] " + m_useItemText;
        return Localization.instance != null ? Localization.instance.Localize(text) : text;
    }
}

public class Localization
{
    public static Localization instance;

    /// <summary>
    /// Host part: the table, from a word without its "$" to its text.
    /// </summary>
    public Dictionary<string, string> m_words = new Dictionary<string, string>();

    /// <summary>
    /// Replaces each "$word" the table holds; the rest stays.
    /// </summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m =>
        {
            string word;
            return m_words.TryGetValue(m.Groups[1].Value, out word) ? word : m.Value;
        });
    }
}

public class Character : MonoBehaviour
{
    public float m_health;

    /// <summary>
    /// The character has nothing of its own to set up here; the plug-in hooks it.
    /// </summary>
    private void Awake()
    {
    }
}

public class ZNet
{
    public static ZNet instance;
    readonly bool m_isServer;

    public ZNet(bool isServer)
    {
        m_isServer = isServer;
    }

    public bool IsServer()
    {
        return m_isServer;
    }
}

public class ZPackage
{
}

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        Meadows = 1,
        BlackForest = 2,
        Mountain = 4,
        Plains = 8,
        Mistlands = 16,
        AshLands = 32,
        Ocean = 64,
    }

    public enum BiomeArea
    {
        Everything = 1,
    }
}

/// <summary>
/// One plain terrain formula: rolling land around the centre with seas where it dips under the
/// water at 30, and biomes in rings by distance from the centre.
/// </summary>
public class WorldGenerator
{
    public static WorldGenerator instance;
    const float WaterLevel = 30f;

    public float GetHeight(float x, float z)
    {
        return 50f + 60f * (float)(Math.Sin(x / 1500.0) * Math.Cos(z / 1100.0));
    }

    public Heightmap.Biome GetBiome(Vector3 point)
    {
        if (GetHeight(point.x, point.z) < WaterLevel)
        {
            return Heightmap.Biome.Ocean;
        }
        float distance = new Vector2(point.x, point.z).magnitude;
        if (distance < 1500f)
        {
            return Heightmap.Biome.Meadows;
        }
        if (distance < 3000f)
        {
            return Heightmap.Biome.BlackForest;
        }
        if (distance < 4500f)
        {
            return Heightmap.Biome.Mountain;
        }
        if (distance < 6000f)
        {
            return Heightmap.Biome.Plains;
        }
        return distance < 8000f ? Heightmap.Biome.Mistlands : Heightmap.Biome.AshLands;
    }
}

public class Location : MonoBehaviour
{
    /// <summary>
    /// A live site standing in the zone that holds the point.
    /// </summary>
    public static Location GetZoneLocation(Vector3 point)
    {
        (int x, int y) zone = ZoneSystem.GetZone(point);
        return GameObject.Live<Location>().FirstOrDefault(l => ZoneSystem.GetZone(l.transform.position).Equals(zone));
    }

    /// <summary>
    /// A live site within half a zone (32 m) of the point, across the ground.
    /// </summary>
    public static Location GetLocation(Vector3 point, bool checkDungeons)
    {
        return GameObject.Live<Location>().FirstOrDefault(l =>
            Vector2.Distance(new Vector2(point.x, point.z), new Vector2(l.transform.position.x, l.transform.position.z)) < 32f);
    }
}

public class Piece : MonoBehaviour
{
    /// <summary>
    /// Host part: the id of the player who built the piece, 0 for none.
    /// </summary>
    public long m_creator;

    public long GetCreator()
    {
        return m_creator;
    }
}

public class PrivateArea : MonoBehaviour
{
}

public class CraftingStation : MonoBehaviour
{
}

public class Bed : MonoBehaviour
{
}
