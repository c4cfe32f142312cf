/*
 * Checks that listed bosses get their health set from a base boss's health times the heroic health
 * multiplier. This applies to prefabs when the scene wakes and to clones that wake later. The
 * tests change base values before the scene is activated, then read m_health through Health.
 */
using MonsterLabZ.Example;
using UnityEngine;
using Xunit;

namespace MonsterLabZ.Tests
{
    public class BossHealthTests : PluginTest
    {
        [Fact]
        public void Listed_bosses_and_their_waking_clones_get_the_base_boss_health_times_the_multiplier()
        {
            Program.ItemDatabase().SetActive(true);
            GameObject sceneObject = Program.Scene();
            ZNetScene scene = sceneObject.GetComponent<ZNetScene>();
            // gd_king's health must be set before the scene wakes, because that is when the boss
            // values are derived from it.
            scene.GetPrefab("gd_king").GetComponent<Character>().m_health = 3000f;
            sceneObject.SetActive(true);
            // The clone is created after the scene has woken and carries its own 5000. It still
            // ends at 18750, so its health is not derived from its own value.
            GameObject clone = Program.Boss("NightmareDragon(Clone)", 5000f);
            clone.SetActive(true);

            // 3000 from gd_king times the multiplier 2.5 gives 7500.
            Assert.Equal(7500f, Health(scene, "Spider_Boss"));
            Assert.Equal(18750f, Health(scene, "NightmareDragon"));
            Assert.Equal(37500f, Health(scene, "ML_AshHuldraQueen1"));
            Assert.Equal(37500f, Health(scene, "Surtr"));
            Assert.Equal(18750f, Health(scene, "Kraken"));
            // gd_king serves as a base and is not itself scaled, so it keeps 3000.
            Assert.Equal(3000f, Health(scene, "gd_king"));
            Assert.Equal(18750f, clone.GetComponent<Character>().m_health);
        }

        [Fact]
        public void A_missing_or_unset_base_boss_gives_the_fallback_and_the_multiplier_is_at_least_one()
        {
            // With a multiplier of 0.5, which is raised to 1, the expected values are the base
            // healths themselves.
            With(ref HeroicAltarConfiguration.HeroicHealthMultiplier, 0.5f, () =>
            {
                GameObject sceneObject = Program.Scene();
                ZNetScene scene = sceneObject.GetComponent<ZNetScene>();
                scene.GetPrefab("gd_king").GetComponent<Character>().m_health = 50f;
                scene.m_prefabs.Remove(scene.GetPrefab("Fader"));
                sceneObject.SetActive(true);

                // gd_king's 50 is not used as a base: Spider_Boss falls back to 2500, not 50.
                Assert.Equal(2500f, Health(scene, "Spider_Boss"));
                Assert.Equal(15000f, Health(scene, "Surtr"));
                Assert.Equal(7500f, Health(scene, "NightmareDragon"));
            });
        }

        static float Health(ZNetScene scene, string boss)
        {
            return scene.GetPrefab(boss).GetComponent<Character>().m_health;
        }
    }
}
