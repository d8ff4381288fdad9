// Stand-in for Unity's Resources, TextAsset and ScriptableObject: text assets read from Application.dataPath/Resources, prefabs registered by the player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static GameObject holder;

        /// <summary>An inactive object kept across scene loads: prefabs parked under it stay out of the running scene.</summary>
        internal static Transform AssetHolder
        {
            get
            {
                if (holder == null)
                {
                    holder = new GameObject("[Assets]");
                    holder.SetActive(false);
                    Object.DontDestroyOnLoad(holder);
                }
                return holder.transform;
            }
        }

        /// <summary>Makes a prefab loadable by its Resources path (e.g. "SatellitePrefabs/0"); it is parked under the inactive asset holder.</summary>
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            prefab.transform.SetParent(AssetHolder, false);
            loaded[Normalize(path) + "|" + typeof(GameObject).Name] = prefab;
        }

        public static T Load<T>(string path) where T : Object
        {
            path = Normalize(path);
            string key = path + "|" + typeof(T).Name;
            if (loaded.TryGetValue(key, out Object found) && found)
            {
                return (T)found;
            }
            Object asset = null;
            if (typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object))
            {
                string file = FindFile(path);
                asset = file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            else if (typeof(T) == typeof(GameObject))
            {
                // Any path loaded as a GameObject gives a new empty object, parked under the
                // inactive holder, in this stub; Unity returns null when no prefab is at the path.
                var placeholder = new GameObject(Path.GetFileName(path));
                placeholder.transform.SetParent(AssetHolder, false);
                asset = placeholder;
            }
            else if (typeof(T) == typeof(Sprite))
            {
                // Sprites and textures are likewise made up for any path here, where Unity returns
                // null for a missing asset; a texture is a blank 1×1 Texture2D.
                asset = new Sprite { name = Path.GetFileName(path) };
            }
            else if (typeof(Texture).IsAssignableFrom(typeof(T)))
            {
                asset = new Texture2D(1, 1) { name = Path.GetFileName(path) };
            }
            if (asset != null)
            {
                loaded[key] = asset;
            }
            return (T)asset;
        }

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        /// <summary>The file at Resources/{path} with any extension.</summary>
        static string FindFile(string path)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name)
                .OrderBy(f => f.EndsWith(".meta") ? 1 : 0).FirstOrDefault();
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8).ReadToEnd();

        public byte[] bytes => data;

        public override string ToString() => text;
    }

    public class ScriptableObject : Object
    {
    }
}
