using System;
using System.Collections;
using UnityEngine;

namespace Soldevio.Resource
{
    /// <summary>
    /// Loads a text file or a bundle, from a local path or a remote address, and keeps its main asset.
    /// </summary>
    public class ABWwwLoader
    {
        readonly string m_strUrl;
        readonly bool m_isText;
        AssetBundle m_bundle;
        UnityEngine.Object m_objMainAsset;

        public ABWwwLoader(string path, bool isText, bool isRemote)
        {
            m_strUrl = isRemote ? path : "file://" + path;
            m_isText = isText;
        }

        /// <summary>
        /// Waits for the file, intTimeOut seconds at the most (-1: no limit); the main asset stays
        /// null when it fails.
        /// </summary>
        public IEnumerator LoadAsync(Action<ABWwwLoader> onFinish, int intTimeOut)
        {
            WWW www = new WWW(m_strUrl);
            float fltEnd = Time.realtimeSinceStartup + intTimeOut;
            while (!www.isDone && (intTimeOut < 0 || Time.realtimeSinceStartup < fltEnd))
            {
                yield return null;
            }
            if (www.isDone && null == www.error)
            {
                if (m_isText)
                {
                    m_objMainAsset = new TextAsset { bytes = www.bytes };
                }
                else
                {
                    m_bundle = www.assetBundle;
                    m_objMainAsset = m_bundle.mainAsset;
                }
            }
            onFinish?.Invoke(this);
        }

        public T MainAsset<T>() where T : UnityEngine.Object
        {
            return m_objMainAsset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_bundle?.Unload(unloadAllLoadedObjects);
            m_bundle = null;
            m_objMainAsset = null;
        }
    }
}
