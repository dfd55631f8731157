// The host: BepInEx loads OmenMod into a Risk of Rain 2 that holds a Mercenary.
using OmenMod;
using RoR2;
using UnityEngine;

namespace OmenModExample
{
    public static class Program
    {
        public static GameObject BuildMercenary(string bodyName = "MercBody", bool withModelLocator = true, bool withSkinController = true, int rendererCount = 4)
        {
            GameObject model = new GameObject("mdlMerc");
            if (withSkinController)
            {
                model.AddComponent<ModelSkinController>().skins = new SkinDef[] { new SkinDef { name = "skinMercDefault", nameToken = "MERC_DEFAULT_SKIN_NAME" } };
            }
            for (int i = 0; i < rendererCount; i++)
            {
                // Renderers are added in order, so with the default four the fourth is the one the
                // Omen skin replaces; a count of three leaves it missing.
                model.AddComponent<Renderer>();
            }
            GameObject body = new GameObject(bodyName);
            if (withModelLocator)
            {
                body.AddComponent<ModelLocator>().modelTransform = model.transform;
            }
            return body;
        }

        public static void LoadPlugin(GameObject body)
        {
            // Resetting the struct clears callbacks left by earlier loads, so only this plugin's
            // Start waits on the next MakeAvailable.
            BodyCatalog.availability = default;
            BodyCatalog.SetBodyPrefabs(new GameObject[] { body });
            new GameObject("BepInEx_Manager").AddComponent<OmenModPlugin>().gameObject.SendMessage("Start");
        }

        private static void Main()
        {
            LoadPlugin(BuildMercenary());
            BodyCatalog.availability.MakeAvailable();
            Language language = new Language();
            language.LoadStrings();
            foreach (SkinDef skin in BodyCatalog.skins[0])
            {
                Console.WriteLine(skin.name + ": " + language.GetLocalizedStringByToken(skin.nameToken));
            }
        }
    }
}
