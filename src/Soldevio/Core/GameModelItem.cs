using UnityEngine;

namespace Soldevio.Core
{
    /// <summary>
    /// A model taken from the pool; its gameObject is null once the pool has destroyed it.
    /// </summary>
    public class GameModelItem
    {
        public string strPath;
        public GameObject gameObject;
        public int intDepr;
        // When it was freed, by Time.realtimeSinceStartup; -1 while in use.
        public float fltFreeTime = -1;
    }
}
