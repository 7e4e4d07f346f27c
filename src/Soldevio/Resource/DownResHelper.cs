/*
 * Runs a download queue. InsertDownList adds files, and DownNext starts Load coroutines on m_mono
 * until intMultiCount are running. Each Load calls DownNext again when its fetch ends, so the
 * queue drains without any other driver. A verified file is written under persistentDataPath,
 * recorded in m_dataFileVersion with the client-cache location and reported through m_onProcess; a
 * failed one goes to listFail and is not queued again. Saving the table to disk is left to the
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Soldevio.Resource
{
    /// <summary>
    /// Downloads its queue from the resource server, intMultiCount files at once, into the local
    /// folder and table; yielding it waits until the queue is done.
    /// </summary>
    public class DownResHelper : CustomYieldInstruction
    {
        /// <summary>
        /// Static, so every helper shares one limit; it is read on each DownNext.
        /// </summary>
        public static int intMultiCount = 2;

        /// <summary>
        /// Grows with each insert and is not reduced when isClear or RemoveDownFile drops waiting
        /// files.
        /// </summary>
        public int intTotalCount = 0;
        public List<UpdateFileInfo> listFail = new List<UpdateFileInfo>();

        readonly MonoBehaviour m_mono;
        readonly UpdateFileInfoDic m_dataFileVersion;
        readonly Action<int, int, UpdateFileInfo> m_onProcess;
        readonly List<UpdateFileInfo> m_listWait = new List<UpdateFileInfo>();
        readonly List<UpdateFileInfo> m_listDowning = new List<UpdateFileInfo>();
        int m_intHasDown = 0;

        public DownResHelper(MonoBehaviour mono, UpdateFileInfoDic dataFileVersion, Action<int, int, UpdateFileInfo> onProcess)
        {
            m_mono = mono;
            m_dataFileVersion = dataFileVersion;
            m_onProcess = onProcess;
        }

        public override bool keepWaiting
        {
            get { return 0 < m_listWait.Count || 0 < m_listDowning.Count; }
        }

        /// <summary>
        /// Queues the files at index, after dropping the queue when isClear is true.
        /// </summary>
        public void InsertDownList(List<UpdateFileInfo> list, int index, bool isClear)
        {
            if (isClear)
            {
                m_listWait.Clear();
            }
            // The index is clamped: with three files waiting, index 10 appends at 3.
            m_listWait.InsertRange(Math.Min(index, m_listWait.Count), list);
            intTotalCount += list.Count;
            DownNext();
        }

        public UpdateFileInfo GetDownningFileInfo(string name)
        {
            return m_listDowning.Find(file => file.name == name);
        }

        public void RemoveDownFile(string name)
        {
            // Affects only waiting files; one already in m_listDowning still finishes.
            m_listWait.RemoveAll(file => file.name == name);
        }

        void DownNext()
        {
            while (m_listDowning.Count < intMultiCount && 0 < m_listWait.Count)
            {
                UpdateFileInfo file = m_listWait[0];
                m_listWait.RemoveAt(0);
                // StartCoroutine runs Load up to its first yield, so the file is already in
                // m_listDowning when the loop tests the count again.
                m_mono.StartCoroutine(Load(file));
            }
        }

        /// <summary>
        /// Downloads one file; a wrong md5 or a failed fetch puts it in listFail.
        /// </summary>
        public IEnumerator Load(UpdateFileInfo file)
        {
            m_listDowning.Add(file);
            WWW www = new WWW(ResourcePath.GetServerFilePath(file.name));
            yield return www;
            m_listDowning.Remove(file);
            // An empty md5 skips the check. ToHexString gives uppercase, hence the
            // case-insensitive compare.
            if (null == www.error && (string.IsNullOrEmpty(file.md5)
                || Convert.ToHexString(MD5.HashData(www.bytes)).Equals(file.md5, StringComparison.OrdinalIgnoreCase)))
            {
                string path = ResourcePath.GetDecompressFilePath(file.name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, www.bytes);
                file.location = (int)UpdateManager.EResLocation.StreamingAssetsClientCache;
                m_dataFileVersion[file.name] = file;
                // m_intHasDown counts successes only, so when any file fails it ends below
                // intTotalCount.
                m_onProcess(intTotalCount, ++m_intHasDown, file);
            }
            else
            {
                Debug.LogError("down file failed: " + file.name + " " + www.error);
                listFail.Add(file);
            }
            DownNext();
        }
    }
}
