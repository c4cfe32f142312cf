/*
 * Checks plug-in start-up. The settings come from the file PluginTest writes, defaults fill in the
 * keys it omits, and each listed game method must carry a Harmony patch owned by the plug-in's id.
 */
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace MonsterLabZ.Tests
{
    public class PluginLoadTests : PluginTest
    {
        [Fact]
        public void Awake_binds_the_settings_file_with_defaults_for_missing_keys_and_registers_the_patches()
        {
            // The values 7, 2.5 and 1200 come from the file; Frigga's 10 and ForcePlaceAnywhere
            // come from defaults, since the file lacks those keys.
            Assert.Equal(7, HeroicAltarConfiguration.BalderDrakeTrophies);
            Assert.Equal(2.5f, HeroicAltarConfiguration.HeroicHealthMultiplier);
            Assert.Equal(1200f, HeroicAltarConfiguration.MinDistanceBetweenHeroicSites);
            Assert.Equal(10, HeroicAltarConfiguration.FriggaSpiderFangs);
            Assert.True(HeroicAltarConfiguration.ForcePlaceAnywhere);

            MethodInfo[] patched =
            {
                AccessTools.Method(typeof(ObjectDB), "Awake"),
                AccessTools.Method(typeof(ZNetScene), "Awake"),
                AccessTools.Method(typeof(OfferingBowl), "Awake"),
                AccessTools.Method(typeof(OfferingBowl), "GetHoverText"),
                AccessTools.Method(typeof(Character), "Awake"),
                AccessTools.Method(typeof(ZoneSystem), "Load"),
                AccessTools.Method(typeof(ZoneSystem), "IsZoneGenerated"),
            };
            foreach (MethodInfo method in patched)
            {
                // Owners lists every Harmony id that patched the method, so other patchers may
                // appear alongside this one.
                Assert.Contains("pelsavex.MLZHeroicAltars", Harmony.GetPatchInfo(method).Owners);
            }
        }
    }
}
