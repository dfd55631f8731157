// Stand-in for Risk of Rain 2.
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public struct ResourceAvailability
    {
        private Action onAvailable;

        /// <summary>
        /// Availability is never recorded here, so a callback added after MakeAvailable waits for
        /// the next call, and MakeAvailable can run callbacks again; the game runs a late callback
        /// at once.
        /// </summary>
        public void CallWhenAvailable(Action callback) => onAvailable += callback;
        public void MakeAvailable() => onAvailable?.Invoke();
    }

    public enum BodyIndex { }

    public static class BodyCatalog
    {
        public static ResourceAvailability availability;
        public static SkinDef[][] skins;
        private static GameObject[] bodyPrefabs;

        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select((body) => body.GetComponent<ModelLocator>()?.modelTransform.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault((body) => body.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    public class Language
    {
        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        /// <summary>
        /// Empty here, whereas the game loads the language's strings; only SetStringByToken fills
        /// this table.
        /// </summary>
        public void LoadStrings() { }
        public void SetStringByToken(string token, string localizedString) => stringsByToken[token] = localizedString;
        public string GetLocalizedStringByToken(string token) => stringsByToken.GetValueOrDefault(token, token);
    }

    public class SkinDef : ScriptableObject
    {
        public struct GameObjectActivation { }
        public struct MeshReplacement
        {
            public Mesh mesh;
            public Renderer renderer;
        }
        public struct MinionSkinReplacement { }
        public struct ProjectileGhostReplacement { }

        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        private void Awake() { }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class CharacterModel
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
    }
}

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        public static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
    }
}
