/*
 * Loads each model's asset bundle once as a seed, downloading the file first when it is not on
 * disk, and hands out GameObject instances of it, reusing freed ones. m_dicSeed maps a file path
 * to its loader, and m_listItem holds every live instance, in use or freed. GetModel seeds on
 * demand through a coroutine on SilentDownManager and then calls itself again. SeedModel, GetModel
 * and FreeModel each start with AutoClear, which destroys instances left freed too long.
 * DestroyAll and UnLoad destroy the instances before they unload the seeds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Soldevio.Resource;
using UnityEngine;

namespace Soldevio.Core
{
    /// <summary>
    /// Keeps each model's seed (its file's loaded main asset) and reuses freed instances of it.
    /// </summary>
    public class GameModelPool : Singleton<GameModelPool>
    {
        public class PoolTypeVo
        {
            public string strFolder;
        }

        public delegate void GetSeedFinish(bool isSus);
        public delegate void GetModeFinish(GameModelItem item);

        /// <summary>
        /// Indexed by level: 0 scene, 1 role, 2 effect. Any other level makes GetPoolType throw
        /// IndexOutOfRangeException.
        /// </summary>
        static readonly PoolTypeVo[] m_arrPoolType =
        {
            new PoolTypeVo { strFolder = "model/scene" },
            new PoolTypeVo { strFolder = "model/role" },
            new PoolTypeVo { strFolder = "model/effect" },
        };

        /// <summary>
        /// Seconds a freed model may wait for reuse before the pool destroys it.
        /// </summary>
        public static float fltAutoClearTime = 60;

        /// <summary>
        /// References, by level, whose seeds and models DestroyAll keeps.
        /// </summary>
        public Dictionary<int, List<string>> dicLiveAcross = new Dictionary<int, List<string>>();

        readonly Dictionary<string, ABWwwLoader> m_dicSeed = new Dictionary<string, ABWwwLoader>();
        readonly List<GameModelItem> m_listItem = new List<GameModelItem>();

        public static PoolTypeVo GetPoolType(int level)
        {
            return m_arrPoolType[level];
        }

        public static string GetPath(string reference, int level)
        {
            // For example, reference "tree" at level 1 gives "model/role/tree.ab", which is the
            // key of m_dicSeed and the value of GameModelItem.strPath.
            return GetPoolType(level).strFolder + "/" + reference + ".ab";
        }

        public bool HaveSeed(string reference, int level)
        {
            return m_dicSeed.ContainsKey(GetPath(reference, level));
        }

        public void SeedModel(string reference, int level, GetSeedFinish finish)
        {
            AutoClear();
            SilentDownManager.Instance.StartCoroutine(OnSeedModel(GetPath(reference, level), finish));
        }

        IEnumerator OnSeedModel(string path, GetSeedFinish finish)
        {
            // Two calls for the same path can both pass this check while the first is still
            // loading; the TryAdd below keeps only one seed.
            if (!m_dicSeed.ContainsKey(path))
            {
                if (!ResourcePath.ExistsLocalFile(path))
                {
                    yield return SilentDownManager.Instance.StartCoroutine(SilentDownManager.Instance.DownFileSyn(path));
                }
                ABWwwLoader loader = new ABWwwLoader(ResourcePath.GetDecompressFilePath(path), false, false);
                yield return loader.LoadAsync(null, -1);
                // Another call may have seeded the same model meanwhile.
                if (null != loader.MainAsset<GameObject>() && !m_dicSeed.TryAdd(path, loader))
                {
                    // The later loader is unloaded with its objects, so the first seed stays.
                    loader.Unload(true);
                }
            }
            // True also when a concurrent call seeded the path even though this load failed.
            finish(m_dicSeed.ContainsKey(path));
        }

        /// <summary>
        /// Hands finish a freed model of that seed, or a new one; returns false when the seed has to
        /// be loaded first, and finish is called later.
        /// </summary>
        public bool GetModel(string reference, int level, GetModeFinish finish, int depr = 0)
        {
            AutoClear();
            string path = GetPath(reference, level);
            // A freed instance is reused before a new one is made; Find takes the first match in
            // list order.
            GameModelItem item = m_listItem.Find(o => o.strPath == path && o.fltFreeTime >= 0);
            if (null == item && m_dicSeed.TryGetValue(path, out ABWwwLoader seed))
            {
                item = new GameModelItem { strPath = path, gameObject = Object.Instantiate(seed.MainAsset<GameObject>()) };
                m_listItem.Add(item);
            }
            if (null == item)
            {
                SeedModel(reference, level, isSus =>
                {
                    // The retry now finds the seed and calls finish synchronously; its return
                    // value is dropped.
                    if (isSus) GetModel(reference, level, finish, depr);
                    else finish(null);
                });
                return false;
            }
            item.fltFreeTime = -1;
            item.intDepr = depr;
            finish(item);
            return true;
        }

        public void FreeModel(GameModelItem model)
        {
            AutoClear();
            // Only stamps the time; the GameObject stays as it is until it is reused or destroyed.
            model.fltFreeTime = Time.realtimeSinceStartup;
        }

        public void DestroyModel(GameModelItem model)
        {
            Object.Destroy(model.gameObject);
            model.gameObject = null;
            m_listItem.Remove(model);
        }

        public void UnLoad(string reference, int level)
        {
            UnLoad(GetPath(reference, level));
        }

        /// <summary>
        /// Without depr destroys every model and seed, with it the models taken with that depr; the
        /// references in dicLiveAcross stay.
        /// </summary>
        public void DestroyAll(int? depr = null)
        {
            HashSet<string> live = dicLiveAcross.SelectMany(kv => kv.Value.Select(r => GetPath(r, kv.Key))).ToHashSet();
            // FindAll copies the matches because DestroyModel removes items from m_listItem, which
            // a direct loop over the list would not allow.
            foreach (GameModelItem item in m_listItem.FindAll(o => (null == depr || o.intDepr == depr) && !live.Contains(o.strPath)))
            {
                DestroyModel(item);
            }
            if (null == depr)
            {
                // ToList copies the keys because UnLoad removes them from m_dicSeed.
                foreach (string path in m_dicSeed.Keys.Where(p => !live.Contains(p)).ToList())
                {
                    UnLoad(path);
                }
            }
        }

        void UnLoad(string path)
        {
            // Instances of the path are destroyed before its bundle is unloaded with all its
            // objects.
            foreach (GameModelItem item in m_listItem.FindAll(o => o.strPath == path))
            {
                DestroyModel(item);
            }
            if (m_dicSeed.Remove(path, out ABWwwLoader seed))
            {
                seed.Unload(true);
            }
        }

        void AutoClear()
        {
            // For example, with fltAutoClearTime 60, an item freed at 100 is destroyed by a call
            // at 161 but not by one at 160, because the test is strict.
            foreach (GameModelItem item in m_listItem.FindAll(o => o.fltFreeTime >= 0 && Time.realtimeSinceStartup - o.fltFreeTime > fltAutoClearTime))
            {
                DestroyModel(item);
            }
        }
    }
}
