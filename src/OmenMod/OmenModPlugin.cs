/*
 * Loads an embedded asset bundle, adds one extra skin to the MercBody character once the body
 * catalog is ready, and registers that skin's display name through a hook on Language.LoadStrings.
 * Start stores the instance, loads the bundle and schedules the rest. The bundle sits in a static
 * field that the shader swap and the skin builder read later, so it has to be loaded first. The
 * skin is built one field at a time, and each assignment is wrapped so a failure names the field
 * that broke. Errors are logged rather than thrown.
 */
using BepInEx;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace OmenMod
{
    [BepInPlugin("com.Dorveren.OmenMod", "OmenMod", "1.0.0")]
    public class OmenModPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Its message holds the name of the skin field whose assignment failed, and its inner
        /// exception holds the original error, so the catch below can log both.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }

        /// <summary>
        /// Set once in Start. Both ReplaceShaders and AddMercBodyOmenSkinDefSkin read it without a
        /// null check.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Collects every material whose shader was swapped. Code here only adds to it and never
        /// reads it.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        internal static OmenModPlugin Instance { get; private set; }
        internal static BepInEx.Logging.ManualLogSource InstanceLogger
        {
            // Stays null until Start sets Instance, so logging through it before then would fail
            // on the null.
            get => Instance?.Logger;
        }

        private void Start()
        {
            Instance = this;
            // The resource name must match the embedded resource's manifest name, and the bundle
            // is loaded synchronously from that stream.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("OmenMod.tepoxyomenmod"))
            {
                assetBundle = AssetBundle.LoadFromStream(stream);
            }

            // Deferred because BodyCatalogInit looks up the body prefab and writes into
            // BodyCatalog.skins, and both need the catalog to be ready.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Wraps every call to Language.LoadStrings, so the token is set again each time a
            // language loads its strings.
            MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);

            ReplaceShaders();
        }

        private static void ReplaceShaders()
        {
            // Gives the bundle's material the game's HGStandard shader. The skin below uses this
            // same material path as its default material.
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/omen mat.mat");
        }
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the shader loads, and that one shader is then
            // assigned to every listed material.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            for (int i = 0; i < materialPaths.Length; i++)
            {
                Material material = assetBundle.LoadAsset<Material>(materialPaths[i]);
                material.shader = shader;

                materialsWithRoRShader.Add(material);
            }
        }

        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original load runs first, and the skin's name token is then set on top of the
            // loaded strings.
            orig(self);

            self.SetStringByToken("DORVEREN_SKIN_OMENSKINDEF_NAME", "Omen");
        }

        /// <summary>
        /// Never calls orig, so while it is hooked SkinDef.Awake's own body does not run.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self) { }
        private static void BodyCatalogInit()
        {
            MethodInfo awakeMethod = typeof(SkinDef).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance);
            // The hook covers only the skin build: CreateInstance inside it would otherwise run
            // Awake before any fields are filled. Remove takes the same static method, so the hook
            // is lifted afterwards.
            MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Add(awakeMethod, (Action<Action<SkinDef>, SkinDef>)Nothing);
            AddMercBodyOmenSkinDefSkin();
            MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Remove(awakeMethod, (Action<Action<SkinDef>, SkinDef>)Nothing);
        }
        private static void AddMercBodyOmenSkinDefSkin()
        {
            string bodyName = "MercBody";
            string skinName = "OmenSkinDef";

            try
            {
                SkinDef skin = null;
                ModelSkinController skinController = null;
                Renderer[] renderers = null;

                GameObject body = BodyCatalog.FindBodyPrefab(bodyName);
                if (!body)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin because \"" + bodyName + "\" doesn't exist");
                    return;
                }
                ModelLocator modelLocator = body.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelLocator\" component");
                    return;
                }
                GameObject model = modelLocator.modelTransform.gameObject;
                // Guards against a missing model object before asking it for a
                // ModelSkinController.
                skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }
                // Inactive children are included, and the renderers[3] used below depends on this
                // array's order.
                renderers = model.GetComponentsInChildren<Renderer>(true);

                skin = ScriptableObject.CreateInstance<SkinDef>();
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\OmenMod\\Icons\\OmenSkinDefIcon.png"));
                skin.name = skinName;
                skin.nameToken = "DORVEREN_SKIN_OMENSKINDEF_NAME";
                skin.rootObject = model;
                // Copies the controller's first existing skin. An empty skins array throws here
                // and is reported under "Base Skins".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { skinController.skins[0] });
                // FirstOrDefault returns null when no unlockable has cachedName "Omen", so
                // unlockableDef stays null without an exception.
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault((def) => def.cachedName == "Omen"));
                TryCatchThrow("Game Object Activations", () => skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>());
                // Takes the fourth renderer. If there are fewer than four, the out-of-range error
                // is reported under "Renderer Infos".
                TryCatchThrow("Renderer Infos", () => skin.rendererInfos = new CharacterModel.RendererInfo[] {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/omen mat.mat"),
                        defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = renderers[3]
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skin.meshReplacements = new SkinDef.MeshReplacement[] {
                    new SkinDef.MeshReplacement
                    {
                         mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\OmenMod\\Meshes\\New_Omen.001.mesh"),
                         renderer = renderers[3]
                    }
                });
                TryCatchThrow("Minion Skin Replacements", () => skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>());

                // Array.Resize swaps in a new array on the controller, so the catalog's entry has
                // to be pointed at that new array too.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
                // Stores the extended array under this body's index, so the catalog lists the new
                // skin as well.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(body)] = skinController.skins;
            }
            catch (FieldException fieldExc)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogWarning("Field causing issue: " + fieldExc.Message);
                InstanceLogger.LogError(fieldExc.InnerException);
            }
            catch (Exception exc)
            {
                InstanceLogger.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                InstanceLogger.LogError(exc);
            }
        }

        /// <summary>
        /// Runs the action and rethrows any exception as a FieldException named by message. A null
        /// action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception innerException)
            {
                throw new FieldException(message, innerException);
            }
        }
    }
}
