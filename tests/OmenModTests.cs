/*
 * Tests drive the plugin through Program.BuildMercenary and LoadPlugin, then fire
 * BodyCatalog.availability so the plugin's deferred work runs. They check that the skin waits for
 * the catalog, the fields of the added Omen skin, its localized name, and that each unusable body
 * logs a warning and keeps only its default skin. BodyCatalog, ContentManager and Console are
 * static and shared, and each test starts with LoadPlugin, which resets availability.
 */
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using static OmenModExample.Program;

namespace OmenMod.Tests
{
    public class OmenModTests
    {
        [Fact]
        public void StartWaitsForTheBodyCatalog()
        {
            LoadPlugin(BuildMercenary());
            // Start alone must not add the skin; it waits for the catalog.
            Assert.Single(BodyCatalog.skins[0]);
            BodyCatalog.availability.MakeAvailable();
            Assert.Equal(2, BodyCatalog.skins[0].Length);
        }

        [Fact]
        public void AddsOmenSkinToMercenary()
        {
            UnlockableDef omen = new UnlockableDef { cachedName = "Omen" };
            ContentManager.unlockableDefs = new UnlockableDef[] { omen };
            GameObject body = BuildMercenary();
            GameObject model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
            LoadPlugin(body);
            BodyCatalog.availability.MakeAvailable();

            SkinDef[] skins = model.GetComponent<ModelSkinController>().skins;
            SkinDef skin = skins[1];
            // The plugin stores one new array in both the controller and the catalog.
            Assert.Same(skins, BodyCatalog.skins[0]);
            Assert.Equal(("OmenSkinDef", "DORVEREN_SKIN_OMENSKINDEF_NAME", omen), (skin.name, skin.nameToken, skin.unlockableDef));
            Assert.Equal(new SkinDef[] { skins[0] }, skin.baseSkins);
            Renderer fourth = model.GetComponentsInChildren<Renderer>(true)[3];
            Assert.Same(fourth, Assert.Single(skin.meshReplacements).renderer);
            Assert.Same(fourth, Assert.Single(skin.rendererInfos).renderer);
            // The stub Addressables hands out one object per key, so Same proves the material uses
            // the game's HGStandard shader.
            Assert.Same(Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion(), skin.rendererInfos[0].defaultMaterial.shader);
        }

        [Fact]
        public void NameReadsOmenAfterLoadStrings()
        {
            LoadPlugin(BuildMercenary());
            Language language = new Language();
            language.LoadStrings();
            Assert.Equal("Omen", language.GetLocalizedStringByToken("DORVEREN_SKIN_OMENSKINDEF_NAME"));
        }

        [Theory]
        [InlineData("CommandoBody", true, true, 4, "[Warning:OmenMod] Failed to add \"OmenSkinDef\" skin because")]
        [InlineData("MercBody", false, true, 4, "have \"ModelLocator\"")]
        [InlineData("MercBody", true, false, 4, "have \"ModelSkinController\"")]
        [InlineData("MercBody", true, true, 3, "Field causing issue: Renderer Infos")]
        public void WarnsAndLeavesSkinsWhenItCannotAdd(string bodyName, bool withModelLocator, bool withSkinController, int rendererCount, string warning)
        {
            StringWriter output = new StringWriter();
            // The plugin's logger writes to Console, so the warning is captured here.
            Console.SetOut(output);
            LoadPlugin(BuildMercenary(bodyName, withModelLocator, withSkinController, rendererCount));
            BodyCatalog.availability.MakeAvailable();

            Assert.Contains(warning, output.ToString());
            Assert.All(BodyCatalog.skins[0], (skin) => Assert.Equal("skinMercDefault", skin.name));
        }
    }
}
