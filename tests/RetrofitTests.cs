/*
 * Checks the retrofit that runs when ZoneSystem.Load is called on a server. It moves location
 * sites that break placement rules, adds sites until each type reaches its quantity, and logs its
 * work. Program.World builds a server or client world. The tests capture console output with Log
 * and inspect m_locationInstances through Sites and Distance. PluginTest resets the private
 * _queued flag, so every test may run the retrofit once. Tests also cover the off switch,
 * placement without forcing, and zones staying generated across the coroutine's frames.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonsterLabZ.Example;
using UnityEngine;
using Xunit;

namespace MonsterLabZ.Tests
{
    public class RetrofitTests : PluginTest
    {
        [Fact]
        public void A_server_load_moves_bad_sites_and_tops_up_every_type_once_per_process()
        {
            ZoneSystem zs = Program.World(true);

            string log = Log(zs.Load);

            foreach (ZoneSystem.ZoneLocation type in zs.m_locations)
            {
                // Every type ends with exactly its m_quantity sites, neither short nor over.
                Assert.Equal(type.m_quantity, zs.CountNrOfLocation(type));
            }
            // The spider cave near the centre moved, but its loaded site stays beside the bed.
            Assert.True(Distance(Sites(zs, "SpiderCave01").Single().m_position) >= 2000f);
            Assert.NotNull(Location.GetLocation(new Vector3(300f, 0f, 200f), true));
            // The Ash Huldra Queen's altar crowded Balder's: it moved away and its site is gone.
            Vector3 balder = Sites(zs, "Balder_Altar").Single().m_position;
            Vector3 huldra = Sites(zs, "AshHuldraQueen_Altar").Single().m_position;
            // The gap is measured on the x/z plane and must reach the 1200 set for
            // MinDistanceBetweenHeroicSites in the settings file.
            Assert.True(Vector2.Distance(new Vector2(balder.x, balder.z), new Vector2(huldra.x, huldra.z)) >= 1200f);
            Assert.Null(Location.GetLocation(new Vector3(-1600f, 0f, 2200f), true));
            // The well in the sea moved; new wells in generated zones stand in the world.
            Assert.DoesNotContain(Sites(zs, "Mystical_Well0"), s => s.m_position.x == 2200f);
            Assert.Contains(Sites(zs, "Mystical_Well0"), s => s.m_placed && Location.GetZoneLocation(s.m_position) != null);
            Assert.Contains("MissingLocationRetrofit done.", log);
            Assert.Contains("ML_ShipWreck02: already 2/2", log);

            // A second world loaded in the same test writes nothing, because the once-per-process
            // flag is already set.
            Assert.Equal(string.Empty, Log(Program.World(true).Load));
        }

        [Fact]
        public void Nothing_happens_on_a_client_or_when_the_retrofit_is_off()
        {
            Assert.Equal(string.Empty, Log(Program.World(false).Load));
            With(ref HeroicAltarConfiguration.RetrofitMissingLocations, false, () =>
            {
                ZoneSystem zs = Program.World(true);
                Assert.Equal(string.Empty, Log(zs.Load));
                // Type 4 still has no sites, so no top-up ran while the retrofit was off.
                Assert.Equal(0, zs.CountNrOfLocation(zs.m_locations[4]));
            });
        }

        [Fact]
        public void Without_forced_placement_sites_are_generated_in_the_widened_ring_and_empty_generated_zones()
        {
            With(ref HeroicAltarConfiguration.ForcePlaceAnywhere, false, () =>
            {
                ZoneSystem zs = Program.World(true);
                // This marks the 95 by 95 block of zones from -47 to 47 as generated, 9025 in all.
                for (int x = -47; x <= 47; x++)
                {
                    for (int y = -47; y <= 47; y++)
                    {
                        zs.m_generatedZones.Add((x, y));
                    }
                }

                string log = Log(zs.Load);

                ZoneSystem.ZoneLocation spider = zs.m_locations[0];
                // The spider cave's distance band is expected to be widened to 2000 through 10000.
                Assert.Equal(2000f, spider.m_minDistance);
                Assert.Equal(10000f, spider.m_maxDistance);
                float spiderDistance = Distance(Sites(zs, "SpiderCave01").Single().m_position);
                Assert.InRange(spiderDistance, 2000f, 10000f);
                // All land of the wells' biomes is generated, so they are placed only if generated zones are let in.
                Assert.Contains("Mystical_Well0: 2/2 placed, spawned", log);
                // Every well must lie in a generated zone, which is only possible when generated
                // zones are allowed.
                Assert.All(Sites(zs, "Mystical_Well0"), s => Assert.Contains(ZoneSystem.GetZone(s.m_position), zs.m_generatedZones));
                Assert.Contains(Sites(zs, "Mystical_Well0"), s => s.m_placed && Location.GetZoneLocation(s.m_position) != null);
            });
        }

        [Fact]
        public void Between_the_frames_of_placement_in_generated_zones_the_game_still_sees_them_generated()
        {
            With(ref HeroicAltarConfiguration.ForcePlaceAnywhere, false, () =>
            {
                ZoneSystem zs = Program.World(true);
                // Run is invoked by reflection and stepped by hand, so the test can check the
                // world between frames.
                IEnumerator run = (IEnumerator)typeof(MissingLocationRetrofit).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                int frames = 0;
                for (; run.MoveNext(); frames++)
                {
                    Assert.True(zs.IsZoneGenerated((0, 0)));
                }
                // More than one frame is needed for the check inside the loop to have run between
                // frames, not just once.
                Assert.True(frames > 1);
            });
        }

        static IEnumerable<ZoneSystem.LocationInstance> Sites(ZoneSystem zs, string type)
        {
            // ToList takes a snapshot, so later changes to m_locationInstances do not alter a
            // result that has already been read.
            return zs.m_locationInstances.Values.Where(s => s.m_location.m_prefabName == type).ToList();
        }

        static float Distance(Vector3 position)
        {
            // Height is ignored: only the distance from the origin on the x/z plane counts.
            return new Vector2(position.x, position.z).magnitude;
        }
    }
}
