/*
 * Adds listed locations to a world that lacks enough of them, working through ZoneSystem's private
 * members by reflection. After ZoneSystem.Load on a server, a coroutine starts once. For each name
 * it removes badly placed instances, runs the game's time-sliced generator, and spawns instances
 * that are still unplaced into zones already generated. If the count is still short, it claims
 * zone slots in growing square rings around the world centre. All steps read and change the same
 * m_locationInstances dictionary. The _ignoreGeneratedSkip flag links the coroutine to a prefix on
 * IsZoneGenerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace MonsterLabZ
{
    internal static class MissingLocationRetrofit
    {
        /// <summary>
        /// These are handled in this order. IsManagedLocation also checks this list, so slot
        /// stealing never evicts any of them.
        /// </summary>
        static readonly string[] LocationNames =
        {
            "SpiderCave01",
            "Balder_Altar",
            "AshHuldraQueen_Altar",
            "AshlandsCave_01",
            "AshlandsCave_02",
            "Mystical_Well0",
            "ML_ShipWreck02",
            "ML_ShipWreck03",
        };

        /// <summary>
        /// Set when the coroutine starts and never cleared here, so later Load calls in the same
        /// session do nothing.
        /// </summary>
        static bool _queued;
        /// <summary>
        /// True only while a step of the placement coroutine runs for generated zones. While it is
        /// set, every IsZoneGenerated call reports false, so it must be cleared in a finally block.
        /// </summary>
        static bool _ignoreGeneratedSkip;

        /// <summary>
        /// The Load hook is required. If IsZoneGenerated cannot be found, the generated-zones
        /// setting has no effect on the time-sliced generator.
        /// </summary>
        internal static void Register(Harmony harmony)
        {
            MethodInfo load = AccessTools.Method(typeof(ZoneSystem), "Load");
            if (load == null)
            {
                HeroicAltarPlugin.LogSource.LogWarning("MissingLocationRetrofit: ZoneSystem.Load not found.");
                return;
            }
            harmony.Patch(load, postfix: new HarmonyMethod(typeof(MissingLocationRetrofit), nameof(AfterLoad)));

            MethodInfo isGen = AccessTools.Method(typeof(ZoneSystem), "IsZoneGenerated");
            if (isGen != null)
            {
                harmony.Patch(isGen, prefix: new HarmonyMethod(typeof(MissingLocationRetrofit), nameof(SkipGeneratedCheck)));
            }
        }

        /// <summary>
        /// A Harmony prefix that returns false skips the original method and hands back __result,
        /// here false. Returning true lets the original run as normal.
        /// </summary>
        static bool SkipGeneratedCheck(ref bool __result)
        {
            if (!_ignoreGeneratedSkip)
            {
                return true;
            }
            __result = false;
            return false;
        }

        static void AfterLoad()
        {
            if (_queued || !HeroicAltarConfiguration.RetrofitMissingLocations)
            {
                return;
            }

            // A null ZNet counts as allowed; only a confirmed client stops here.
            if (ZNet.instance != null && !ZNet.instance.IsServer())
            {
                return;
            }

            if (HeroicAltarPlugin.Instance == null)
            {
                return;
            }

            _queued = true;
            HeroicAltarPlugin.Instance.StartCoroutine(Run());
        }

        static IEnumerator Run()
        {
            // Waits two seconds after Load before starting, then reads ZoneSystem.instance afresh.
            yield return new WaitForSeconds(2f);
            ZoneSystem zs = ZoneSystem.instance;
            if (zs == null)
            {
                yield break;
            }

            // Runs before the loop. If ForcePlaceAnywhere is on, RelaxFilters later overwrites
            // these SpiderCave01 distances.
            WidenSpiderCave(zs);

            // Both private helpers are looked up by exact signature. If either is missing, nothing
            // is placed.
            MethodInfo sliced = AccessTools.Method(
                typeof(ZoneSystem),
                "GenerateLocationsTimeSliced",
                new[] { typeof(ZoneSystem.ZoneLocation), typeof(Stopwatch), typeof(ZPackage) });
            MethodInfo countMethod = AccessTools.Method(typeof(ZoneSystem), "CountNrOfLocation", new[] { typeof(ZoneSystem.ZoneLocation) });
            if (sliced == null || countMethod == null)
            {
                Log("MissingLocationRetrofit: ZoneSystem location helpers not found.");
                yield break;
            }

            bool includeGenerated = HeroicAltarConfiguration.PlaceInGeneratedZones;
            List<string> log = new List<string>();

            for (int i = 0; i < LocationNames.Length; i++)
            {
                string name = LocationNames[i];
                ZoneSystem.ZoneLocation loc = FindLocation(zs, name);
                if (loc == null || !loc.m_enable)
                {
                    log.Add(name + ": type not registered");
                    continue;
                }

                // The biome is kept across RelaxFilters because TryStealCell filters on m_biome
                // unless ForcePlaceAnywhere is on.
                Heightmap.Biome saved = loc.m_biome;
                RelaxFilters(loc);
                loc.m_biome = saved;
                // Removal comes before counting, so instances that were just dropped count as
                // missing.
                RemoveInvalidPlacements(zs, loc);

                int have = (int)countMethod.Invoke(zs, new object[] { loc });
                // Example: with quantity 1 and one valid instance, the result is logged as
                // "already 1/1" and nothing is placed.
                if (have >= loc.m_quantity)
                {
                    log.Add(name + ": already " + have + "/" + loc.m_quantity);
                    continue;
                }

                bool anywhere = HeroicAltarConfiguration.ForcePlaceAnywhere;
                Log("Retrofit placing " + name + " (" + have + "/" + loc.m_quantity + ")" +
                    (anywhere ? " ForcePlaceAnywhere (any biome/zone, steal slots)." : (includeGenerated ? " generated empty zones." : " ungenerated only.")));

                int stolen = 0;
                int spawned = 0;
                if (!anywhere)
                {
                    // When generated zones are allowed, the generated check is turned off only while
                    // a step of this placement routine runs, not across the frames it waits, so
                    // the game's own zone streaming meanwhile still sees which zones are generated.
                    Stopwatch sw = new Stopwatch();
                    ZPackage pkg = new ZPackage();
                    // The generator is a coroutine; it is stepped by hand so the flag can be set
                    // around each MoveNext only.
                    if (sliced.Invoke(zs, new object[] { loc, sw, pkg }) is IEnumerator routine)
                    {
                        while (true)
                        {
                            _ignoreGeneratedSkip = includeGenerated;
                            try
                            {
                                if (!routine.MoveNext())
                                {
                                    break;
                                }
                            }
                            finally
                            {
                                _ignoreGeneratedSkip = false;
                            }
                            // Passes on whatever the generator yields, so this coroutine waits
                            // exactly as it asks.
                            yield return routine.Current;
                        }
                    }
                    // The generator only registers slots, so slots that landed in
                    // already-generated zones are spawned here.
                    spawned = SpawnUnplacedInGeneratedZones(zs, name);
                }

                int after = (int)countMethod.Invoke(zs, new object[] { loc });
                if (after < loc.m_quantity)
                {
                    // Example: quantity 3 with 1 present asks StealSlots for 2 more slots, then
                    // spawns any new slots that sit in generated zones.
                    stolen = StealSlots(zs, loc, loc.m_quantity - after, anywhere);
                    after = (int)countMethod.Invoke(zs, new object[] { loc });
                    spawned += SpawnUnplacedInGeneratedZones(zs, name);
                }
                // "placed" means the count rose since the first count, even if the quantity is
                // still not met.
                log.Add(name + ": " + after + "/" + loc.m_quantity + (after > have ? " placed" : " still missing") +
                        (stolen > 0 ? ", stole " + stolen + " unused/occupied zone slots" : "") +
                        (spawned > 0 ? ", spawned " + spawned + " into generated zones" : ""));
            }

            Log("MissingLocationRetrofit done. Surtr/Kraken have no ZoneLocation (Surtr is LavaChamber inside Ashlands content, Kraken is an ocean spawn). " + string.Join("; ", log.ToArray()));
        }

        static int SpawnUnplacedInGeneratedZones(ZoneSystem zs, string prefabName)
        {
            MethodInfo spawnLoc = AccessTools.Method(typeof(ZoneSystem), "SpawnLocation");
            MethodInfo getZone = AccessTools.Method(typeof(ZoneSystem), "GetZone", new[] { typeof(Vector3) });
            MethodInfo isGen = AccessTools.Method(typeof(ZoneSystem), "IsZoneGenerated");
            FieldInfo field = AccessTools.Field(typeof(ZoneSystem), "m_locationInstances");
            if (spawnLoc == null || getZone == null || isGen == null || field == null)
            {
                return 0;
            }

            IDictionary dict = field.GetValue(zs) as IDictionary;
            if (dict == null)
            {
                return 0;
            }

            Type spawnMode = AccessTools.Inner(typeof(ZoneSystem), "SpawnMode");
            // If the SpawnMode type is not found, a boxed int 0 is passed instead of the enum
            // value.
            object clientSpawn = spawnMode == null ? (object)0 : Enum.ToObject(spawnMode, 0);

            int spawned = 0;
            // The keys are copied first because the loop writes entries back into the dictionary,
            // which would break a live key enumeration.
            ArrayList keys = new ArrayList(dict.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                object key = keys[i];
                if (!(dict[key] is ZoneSystem.LocationInstance inst))
                {
                    continue;
                }
                if (inst.m_placed || inst.m_location == null || inst.m_location.m_prefabName != prefabName)
                {
                    continue;
                }
                object zone = getZone.IsStatic ? getZone.Invoke(null, new object[] { inst.m_position }) : getZone.Invoke(zs, new object[] { inst.m_position });
                if (zone == null)
                {
                    continue;
                }
                // Only zones already generated are handled here; ungenerated zones are left for
                // the game's own generation.
                if (!(bool)isGen.Invoke(zs, new object[] { zone }))
                {
                    continue;
                }
                if (IsLandBossLocation(prefabName) && !IsDryLand(zs, inst.m_position))
                {
                    continue;
                }
                if (TooCloseToOtherHeroic(dict, inst.m_position, prefabName))
                {
                    continue;
                }

                // Unity's integer Range excludes its upper bound, so the seed is between 0 and
                // 99998.
                int seed = UnityEngine.Random.Range(0, 99999);
                spawnLoc.Invoke(
                    zs,
                    new object[]
                    {
                        inst.m_location,
                        seed,
                        inst.m_position,
                        Quaternion.identity,
                        clientSpawn,
                        new List<GameObject>(),
                        true
                    });
                inst.m_placed = true;
                // Writes the changed instance back so the dictionary records it as placed and
                // later passes skip it.
                dict[key] = inst;
                spawned++;
            }

            return spawned;
        }

        static int StealSlots(ZoneSystem zs, ZoneSystem.ZoneLocation loc, int need, bool anywhere)
        {
            if (need <= 0 || loc == null)
            {
                return 0;
            }

            MethodInfo getZone = AccessTools.Method(typeof(ZoneSystem), "GetZone", new[] { typeof(Vector3) });
            MethodInfo register = AccessTools.Method(typeof(ZoneSystem), "RegisterLocation");
            FieldInfo field = AccessTools.Field(typeof(ZoneSystem), "m_locationInstances");
            if (getZone == null || register == null || field == null ||
                !(field.GetValue(zs) is IDictionary dict))
            {
                return 0;
            }

            // The distance from the world centre is clamped to at least 500 m. The 20000 m limit
            // is an outer bound for TryStealCell.
            float min = HeroicAltarConfiguration.MinDistanceFromWorldCenter;
            if (min < 500f)
            {
                min = 500f;
            }
            float max = 20000f;

            int placed = 0;
            // Up to four passes, each asked only for what is still missing. Free slots are tried
            // before occupied ones, and biome-matched slots before any biome. The last two passes
            // run only with ForcePlaceAnywhere. Example: need 2, pass one finds 1, and pass two is
            // asked for 1.
            placed += StealPass(zs, loc, dict, getZone, register, min, max, need, true, false);
            if (placed < need)
            {
                placed += StealPass(zs, loc, dict, getZone, register, min, max, need - placed, false, false);
            }
            if (placed < need && anywhere)
            {
                placed += StealPass(zs, loc, dict, getZone, register, min, max, need - placed, true, true);
                if (placed < need)
                {
                    placed += StealPass(zs, loc, dict, getZone, register, min, max, need - placed, false, true);
                }
            }
            return placed;
        }

        static int StealPass(
            ZoneSystem zs,
            ZoneSystem.ZoneLocation loc,
            IDictionary dict,
            MethodInfo getZone,
            MethodInfo register,
            float min,
            float max,
            int need,
            bool unplacedOnly,
            bool anywhere)
        {
            int placed = 0;
            // 64 is the zone size, so rings start at the first ring near the minimum distance; 500
            // m gives k = 7. The ring loop stops at k = 170.
            int minK = (int)(min / 64f);
            if (minK < 1)
            {
                minK = 1;
            }
            for (int k = minK; k <= 170 && placed < need; k++)
            {
                // Ring k is the border of a square of side 2k+1 cells. The top and bottom rows
                // take 4k+2 cells and the sides take 4k-2 cells without the corners, so all 8k
                // cells are visited once.
                for (int ix = -k; ix <= k && placed < need; ix++)
                {
                    TryStealCell(zs, loc, dict, getZone, register, min, max, anywhere, unplacedOnly, ix, -k, 64f, ref placed, need);
                    if (k != 0)
                    {
                        TryStealCell(zs, loc, dict, getZone, register, min, max, anywhere, unplacedOnly, ix, k, 64f, ref placed, need);
                    }
                }
                for (int iy = -k + 1; iy <= k - 1 && placed < need; iy++)
                {
                    TryStealCell(zs, loc, dict, getZone, register, min, max, anywhere, unplacedOnly, -k, iy, 64f, ref placed, need);
                    TryStealCell(zs, loc, dict, getZone, register, min, max, anywhere, unplacedOnly, k, iy, 64f, ref placed, need);
                }
            }
            return placed;
        }

        static void TryStealCell(
            ZoneSystem zs,
            ZoneSystem.ZoneLocation loc,
            IDictionary dict,
            MethodInfo getZone,
            MethodInfo register,
            float min,
            float max,
            bool anywhere,
            bool unplacedOnly,
            int ix,
            int iy,
            float zoneSize,
            ref int placed,
            int need)
        {
            if (placed >= need)
            {
                return;
            }
            // Uses the zone's centre. Example: ix 7, iy 0 gives (480, 32), whose distance of about
            // 481 m fails a 500 m minimum.
            Vector3 pos = new Vector3(ix * zoneSize + zoneSize * 0.5f, 0f, iy * zoneSize + zoneSize * 0.5f);
            float mag = new Vector2(pos.x, pos.z).magnitude;
            if (mag < min || mag > max)
            {
                return;
            }
            if (!anywhere)
            {
                WorldGenerator wg = WorldGenerator.instance;
                // The biome is sampled at height 0, and any overlap with the location's biome mask
                // passes.
                if (wg != null && (wg.GetBiome(pos) & loc.m_biome) == 0)
                {
                    return;
                }
            }
            if (HasPlayerBuild(pos) || (IsLandBossLocation(loc.m_prefabName) && !IsDryLand(zs, pos)))
            {
                return;
            }
            if (TooCloseToOtherHeroic(dict, pos, loc.m_prefabName))
            {
                return;
            }

            object zid = getZone.IsStatic ? getZone.Invoke(null, new object[] { pos }) : getZone.Invoke(zs, new object[] { pos });
            if (zid == null)
            {
                return;
            }
            // Another prefab's slot is taken only if it is not one of the listed locations, and,
            // in unplaced-only passes, not yet placed. That entry is removed before registering
            // the new one.
            if (dict.Contains(zid))
            {
                if (!(dict[zid] is ZoneSystem.LocationInstance existing))
                {
                    return;
                }
                if (existing.m_location != null && existing.m_location.m_prefabName == loc.m_prefabName)
                {
                    return;
                }
                if (IsManagedLocation(existing.m_location != null ? existing.m_location.m_prefabName : null))
                {
                    return;
                }
                if (unplacedOnly && existing.m_placed)
                {
                    return;
                }
                dict.Remove(zid);
            }

            SetLandHeight(zs, ref pos);
            // Registered as not yet placed, so the zone gets the location when it generates, or
            // SpawnUnplacedInGeneratedZones spawns it if the zone is already generated.
            register.Invoke(zs, new object[] { loc, pos, false });
            placed++;
            Log("Retrofit assigned " + loc.m_prefabName + " at " + pos.ToString("F0") + (anywhere ? " (ForcePlaceAnywhere)" : (unplacedOnly ? " (unplaced slot)" : " (replaced slot)")));
        }

        static bool IsManagedLocation(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return false;
            }
            for (int i = 0; i < LocationNames.Length; i++)
            {
                if (LocationNames[i] == prefabName)
                {
                    return true;
                }
            }
            return false;
        }

        static bool IsUniqueHeroic(string prefabName)
        {
            return prefabName == "SpiderCave01" || prefabName == "Balder_Altar" || prefabName == "AshHuldraQueen_Altar";
        }

        static int UniquePriority(string prefabName)
        {
            if (prefabName == "SpiderCave01") return 0;
            if (prefabName == "Balder_Altar") return 1;
            if (prefabName == "AshHuldraQueen_Altar") return 2;
            return 10;
        }

        static float SpacingFor(string a, string b)
        {
            // The unique three are also land-boss locations, so a pair of them takes the first
            // branch. Other land-boss pairs get half the setting, with a floor of 400: a setting
            // of 2000 gives 1000. Any other pair gets 0, meaning no limit.
            if (IsUniqueHeroic(a) && IsUniqueHeroic(b))
            {
                return HeroicAltarConfiguration.MinDistanceBetweenHeroicSites;
            }
            if (IsLandBossLocation(a) && IsLandBossLocation(b))
            {
                return Mathf.Max(400f, HeroicAltarConfiguration.MinDistanceBetweenHeroicSites * 0.5f);
            }
            return 0f;
        }

        static bool TooCloseToOtherHeroic(IDictionary dict, Vector3 pos, string selfName)
        {
            if (dict == null || !IsLandBossLocation(selfName))
            {
                return false;
            }

            foreach (object v in dict.Values)
            {
                if (!(v is ZoneSystem.LocationInstance inst) || inst.m_location == null)
                {
                    continue;
                }

                string other = inst.m_location.m_prefabName;
                // Instances of the same prefab are ignored here; RelaxFilters sets their own
                // spacing through m_minDistanceFromSimilar.
                if (other == selfName)
                {
                    continue;
                }

                float limit = SpacingFor(selfName, other);
                if (limit <= 0f)
                {
                    continue;
                }

                float dist = Vector2.Distance(new Vector2(pos.x, pos.z), new Vector2(inst.m_position.x, inst.m_position.z));
                if (dist < limit)
                {
                    return true;
                }
            }
            return false;
        }

        static bool TooCloseToHigherPriorityHeroic(IDictionary dict, Vector3 pos, string selfName)
        {
            if (dict == null || !IsLandBossLocation(selfName))
            {
                return false;
            }

            int selfPri = UniquePriority(selfName);
            foreach (object v in dict.Values)
            {
                if (!(v is ZoneSystem.LocationInstance inst) || inst.m_location == null)
                {
                    continue;
                }

                string other = inst.m_location.m_prefabName;
                // Only others with a strictly lower priority number count. Balder_Altar is crowded
                // by SpiderCave01 but not the reverse. Two prefabs at priority 10 never crowd each
                // other.
                if (other == selfName || UniquePriority(other) >= selfPri)
                {
                    continue;
                }

                float limit = SpacingFor(selfName, other);
                if (limit <= 0f)
                {
                    continue;
                }

                float dist = Vector2.Distance(new Vector2(pos.x, pos.z), new Vector2(inst.m_position.x, inst.m_position.z));
                if (dist < limit)
                {
                    return true;
                }
            }
            return false;
        }

        static void DespawnLoadedLocation(Vector3 pos, string prefabName)
        {
            if (HasPlayerBuild(pos))
            {
                Log("Left spawned " + prefabName + " in place (player builds nearby).");
                return;
            }

            // The location covering the zone is tried first, then any location near the point. The
            // object is destroyed only if its name contains the prefab name in any letter case.
            Location loc = Location.GetZoneLocation(pos);
            if (loc == null)
            {
                loc = Location.GetLocation(pos, true);
            }
            if (loc == null)
            {
                return;
            }
            if (loc.gameObject.name.IndexOf(prefabName, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            UnityEngine.Object.Destroy(loc.gameObject);
            Log("Despawned loaded " + prefabName + " so it can be relocated.");
        }

        static bool IsLandBossLocation(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return false;
            }
            return prefabName == "SpiderCave01" ||
                   prefabName == "Balder_Altar" ||
                   prefabName == "AshHuldraQueen_Altar" ||
                   prefabName == "AshlandsCave_01" ||
                   prefabName == "AshlandsCave_02" ||
                   prefabName == "Mystical_Well0";
        }

        static void SetLandHeight(ZoneSystem zs, ref Vector3 pos)
        {
            float terrain = 0f;
            if (WorldGenerator.instance != null)
            {
                terrain = WorldGenerator.instance.GetHeight(pos.x, pos.z);
            }
            float ground = zs != null ? zs.GetGroundHeight(pos) : terrain;
            // Uses the larger of the ground and the generated terrain height, unless ground is 1
            // or below, in which case the terrain height alone is used.
            pos.y = ground > 1f ? Mathf.Max(ground, terrain) : terrain;
        }

        static bool IsDryLand(ZoneSystem zs, Vector3 pos)
        {
            // Nine samples: the centre, 32 m along each axis, 48 m along ±x, and two diagonals at
            // (32, 32) and (-32, -32). Any wet sample fails the whole site.
            float[] dx = { 0f, 32f, -32f, 0f, 0f, 48f, -48f, 32f, -32f };
            float[] dz = { 0f, 0f, 0f, 32f, -32f, 0f, 0f, 32f, -32f };
            for (int i = 0; i < dx.Length; i++)
            {
                Vector3 sample = new Vector3(pos.x + dx[i], pos.y, pos.z + dz[i]);
                if (!IsDrySample(zs, sample))
                {
                    return false;
                }
            }
            return true;
        }

        static bool IsDrySample(ZoneSystem zs, Vector3 pos)
        {
            if (WorldGenerator.instance != null && WorldGenerator.instance.GetBiome(pos) == Heightmap.Biome.Ocean)
            {
                return false;
            }

            float waterLevel = 30f;
            if (zs != null)
            {
                waterLevel = zs.m_waterLevel;
            }
            // Example: with a water level of 30 and MinLandAltitude 2, the surface must be at
            // least 32.
            float minDry = waterLevel + HeroicAltarConfiguration.MinLandAltitude;

            float terrain = 0f;
            if (WorldGenerator.instance != null)
            {
                terrain = WorldGenerator.instance.GetHeight(pos.x, pos.z);
            }
            float ground = zs != null ? zs.GetGroundHeight(pos) : terrain;
            float surface = terrain;
            if (ground > 1f)
            {
                surface = Mathf.Max(ground, terrain);
            }

            return surface >= minDry;
        }

        static void RemoveInvalidPlacements(ZoneSystem zs, ZoneSystem.ZoneLocation loc)
        {
            FieldInfo field = AccessTools.Field(typeof(ZoneSystem), "m_locationInstances");
            if (loc == null || field == null ||
                !(field.GetValue(zs) is IDictionary dict))
            {
                return;
            }

            float minDist = HeroicAltarConfiguration.MinDistanceFromWorldCenter;
            ArrayList remove = new ArrayList();
            // Keys are gathered first and removed after the loop, so the dictionary does not
            // change while it is enumerated.
            foreach (object k in dict.Keys)
            {
                if (!(dict[k] is ZoneSystem.LocationInstance inst))
                {
                    continue;
                }
                if (inst.m_location == null || inst.m_location.m_prefabName != loc.m_prefabName)
                {
                    continue;
                }

                float mag = new Vector2(inst.m_position.x, inst.m_position.z).magnitude;

                bool waterMisplaced = IsLandBossLocation(loc.m_prefabName) && !IsDryLand(zs, inst.m_position);
                // A slot is dropped if it is too near the centre, wet for a land-boss location, or
                // crowded by a higher-priority site. The log reason is picked in that order: wet
                // first, then crowded, then distance.
                bool crowded = TooCloseToHigherPriorityHeroic(dict, inst.m_position, loc.m_prefabName);

                if (mag >= minDist && !waterMisplaced && !crowded)
                {
                    continue;
                }

                remove.Add(k);
                string why = waterMisplaced
                    ? " underwater/ocean"
                    : crowded
                        ? " overlapping another MLZ heroic"
                        : " too close to spawn (" + mag.ToString("0") + " m)";
                Log("Removing " + loc.m_prefabName + why);
                // The dictionary entry is removed even when DespawnLoadedLocation leaves the
                // loaded object because of nearby builds.
                DespawnLoadedLocation(inst.m_position, loc.m_prefabName);
            }

            for (int i = 0; i < remove.Count; i++)
            {
                dict.Remove(remove[i]);
            }
        }

        static bool HasPlayerBuild(Vector3 pos)
        {
            if (!HeroicAltarConfiguration.SkipPlayerBuiltZones)
            {
                return false;
            }

            // Checks a 40 m sphere. A ward, crafting station or bed counts as a player build, as
            // does any piece with a non-zero creator.
            Collider[] colliders = Physics.OverlapSphere(pos, 40f);
            if (colliders == null)
            {
                return false;
            }

            for (int i = 0; i < colliders.Length; i++)
            {
                Collider col = colliders[i];
                if (col == null)
                {
                    continue;
                }
                if (col.GetComponentInParent<PrivateArea>() != null ||
                    col.GetComponentInParent<CraftingStation>() != null ||
                    col.GetComponentInParent<Bed>() != null)
                {
                    return true;
                }
                Piece piece = col.GetComponentInParent<Piece>();
                if (piece != null && piece.GetCreator() != 0L)
                {
                    return true;
                }
            }
            return false;
        }

        static void RelaxFilters(ZoneSystem.ZoneLocation loc)
        {
            if (loc == null || !HeroicAltarConfiguration.ForcePlaceAnywhere)
            {
                return;
            }

            // Changes the shared ZoneLocation for the rest of the session. The three unique sites
            // keep the configured spacing from similar sites; the rest keep 400 m.
            loc.m_biomeArea = Heightmap.BiomeArea.Everything;
            loc.m_minDistanceFromCenter = 0f;
            loc.m_maxDistanceFromCenter = 20000f;
            loc.m_minDistance = 0f;
            loc.m_maxDistance = 20000f;
            loc.m_minAltitude = HeroicAltarConfiguration.MinLandAltitude;
            loc.m_maxAltitude = 5000f;
            loc.m_minDistanceFromSimilar = IsUniqueHeroic(loc.m_prefabName) ? HeroicAltarConfiguration.MinDistanceBetweenHeroicSites : 400f;
            loc.m_inForest = false;
            loc.m_minTerrainDelta = 0f;
            loc.m_maxTerrainDelta = 9999f;
            loc.m_surroundCheckVegetation = false;
            loc.m_unique = false;
        }

        static void WidenSpiderCave(ZoneSystem zs)
        {
            ZoneSystem.ZoneLocation loc = FindLocation(zs, "SpiderCave01");
            if (loc == null)
            {
                return;
            }

            float min = HeroicAltarConfiguration.SpiderCaveMinDistance;
            float max = HeroicAltarConfiguration.SpiderCaveMaxDistance;
            loc.m_minDistanceFromCenter = min;
            loc.m_maxDistanceFromCenter = max;
            loc.m_minDistance = min;
            loc.m_maxDistance = max;
        }

        static ZoneSystem.ZoneLocation FindLocation(ZoneSystem zs, string prefabName)
        {
            List<ZoneSystem.ZoneLocation> list = zs.m_locations;
            if (list == null)
            {
                return null;
            }

            for (int i = 0; i < list.Count; i++)
            {
                ZoneSystem.ZoneLocation loc = list[i];
                // Returns the first entry with this prefab name, or null.
                if (loc != null && loc.m_prefabName == prefabName)
                {
                    return loc;
                }
            }
            return null;
        }

        static void Log(string msg)
        {
            HeroicAltarPlugin.LogSource.LogInfo(msg);
        }

    }
}
