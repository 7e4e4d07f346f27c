/*
 * Downloads game resources in the background through one shared DownResHelper queue, hosted as a
 * singleton component on a persistent object. StartSilentDown fetches a download list from the
 * server with retries, feeds it to the helper in up to three passes, then saves the local asset
 * list and records the version in PlayerPrefs so a later call can skip the work. DownFile queues
 * single server-only files on demand, while DownFileSyn lets a coroutine wait for one file. Update
 * measures frame rate every half second and sets the helper's static concurrency limit from it,
 * overriding any limit set elsewhere.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;
using LitJson;
using LuaInterface;
using Soldevio.Resource;
using DateTime = System.DateTime;

namespace Soldevio.Resource
{
    public class SilentDownManager : MonoBehaviour
    {
        /// <summary>
        /// Lazily creates the singleton: reuses a scene object named "UpdateManager" if one exists,
        /// else creates one. The component is added on first access only and cached in m_instance.
        /// </summary>
        public static SilentDownManager Instance
        {
            get
            {
                if (null == m_instance)
                {
                    GameObject objTemp = GameObject.Find("UpdateManager");

                    if (null == objTemp)
                    {
                        objTemp = new GameObject("UpdateManager");
                        // DontDestroyOnLoad applies only to a newly created object; a found object
                        // keeps whatever lifetime it already has.
                        DontDestroyOnLoad(objTemp);
                    }

                    m_instance = objTemp.AddComponent<SilentDownManager>();


                }

                return m_instance;
            }
        }

        protected const string assetDownListFileName = "assetlistdown";


        private float m_fltTime = 0;
        private bool m_isDowing = false;

        List<UpdateFileInfo> m_listResDown = null; //下载队列
        DownResHelper m_downHelper = null; //下载队列



        /// <summary>
        /// Reads and writes a static on DownResHelper, so the value is shared by every helper
        /// instance, not only m_downHelper.
        /// </summary>
        public int intLimitDownCount
        {
            get
            {
                return DownResHelper.intMultiCount;
            }
            set
            {
                DownResHelper.intMultiCount = value;
            }
        }


        private int m_intTotalNum = 1;
        /// <summary>
        /// 下载总数量
        /// </summary>


        public int intTotalNum
        {
            // Reports the helper's own count, or 0 when there is no helper, as before a start or
            // after StopSilentDown.
            get
            {
                if (null != m_downHelper)
                {
                    return m_downHelper.intTotalCount;
                }
                return 0;
            }
        }

        private int m_intCurNum = 0;
        /// <summary>
        /// 已下载数量
        /// </summary>


        public int intCurNum
        {
            // Kept current by OnDownProcess with the helper's downloaded-so-far count.
            get { return m_intCurNum; }
        }

        #region 高响应
        double renderLastInterval;
        int renderFrames;
        double renderfps;
        /// <summary>
        /// Seconds between frame-rate samples in Update; at 0.5, 30 frames in one window gives 60
        /// fps.
        /// </summary>
        public double renderInterval = 0.5;
        #endregion

        /// <summary>
        /// When updating is enabled, this always replaces the helper with a fresh one. The list is
        /// fetched if PlayerPrefs has no "SilentDownNumber" or it differs from "VersionNumber", or
        /// whenever isAlwayGetDownList is true, which is the default. When updating is disabled, it
        /// only makes sure a helper exists so DownFile and DownFileSyn have a queue.
        /// </summary>
        public void StartSilentDown(bool isAlwayGetDownList = true)
        {
            if (UpdateParmsData.isUpdate)
            {


                m_downHelper = new DownResHelper(this, UpdateManager.Instance.dataFileVersion, OnDownProcess);
                bool bllFirtUpdate = false;
                if (PlayerPrefs.HasKey("SilentDownNumber"))
                {
                    string versionNumber = PlayerPrefs.GetString("VersionNumber");

                    if (versionNumber != PlayerPrefs.GetString("SilentDownNumber"))//第一次下现从这个里面取
                    {
                        bllFirtUpdate = true;
                    }
                }
                else
                {
                    bllFirtUpdate = true;
                }

                if (bllFirtUpdate || isAlwayGetDownList)
                {
                    m_isDowing = true;
                    // Starts at two parallel downloads; Update may change this at its next sample.
                    intLimitDownCount = 2;
                    StartCoroutine(OnStartSilentDown(OnDownEnd));
                }
                else
                {
                    m_isDowing = false;
                }
            }
            else
            {
                if (null == m_downHelper)
                {
                    m_downHelper = new DownResHelper(this, UpdateManager.Instance.dataFileVersion, OnDownProcess);
                }
            }
        }


        /// <summary>
        /// Does nothing unless a list download is running. StopAllCoroutines also ends any
        /// DownFileSyn and helper loads started on this component, and with the helper gone
        /// DownFile drops requests until a helper is created again.
        /// </summary>
        public void StopSilentDown()
        {
            if (m_isDowing)
            {
                m_downHelper = null;
                StopAllCoroutines();
                m_isDowing = false;
            }
        }

        /// <summary>
        /// Only names whose location is Server and that are missing locally are queued, each with
        /// size 0, empty md5 and a client-cache location; the batch goes in at position 0 of the
        /// helper queue. Without a helper the request is discarded.
        /// </summary>
        public void DownFile(string[] files)
        {
            string str = null;
            UpdateFileInfo file = null;
            List<UpdateFileInfo> listFiles = new List<UpdateFileInfo>();
            for (int i = 0, intLen = files.Length; i < intLen; i++)
            {
                str = files[i];
                if (UpdateManager.Instance.GetResLocation(str) == (int)UpdateManager.EResLocation.Server)
                {
                    if (!ResourcePath.ExistsLocalFile(str))
                    {
                        file = new UpdateFileInfo();
                        file.name = str;
                        file.size = 0;
                        file.md5 = String.Empty;
                        file.location =
                            (int)UpdateManager.EResLocation.StreamingAssetsClientCache;

                        listFiles.Add(file);
                    }
                }
            }
            if (0 < listFiles.Count)
            {
                if (null != m_downHelper)
                {
                    m_downHelper.InsertDownList(listFiles, 0, false);
                }
            }

        }

        /// <summary>
        /// Excluded from Lua export by NoToLua; finishes once the named file has been fetched or
        /// waited on.
        /// </summary>
        [NoToLua]
        public IEnumerator DownFileSyn(string file)
        {
            if (null == m_downHelper)
            {
                m_downHelper = new DownResHelper(this, UpdateManager.Instance.dataFileVersion, OnDownProcess);
            }
            if (null != m_downHelper)
            {
                // If the helper is not already fetching the file, it is removed from the queue and
                // loaded directly so it is not fetched twice; otherwise this waits on the running
                // transfer through WaitForFileDown.
                UpdateFileInfo fileInfo = m_downHelper.GetDownningFileInfo(file);
                if (null == fileInfo)
                {
                    fileInfo = new UpdateFileInfo();
                    fileInfo.name = file;
                    fileInfo.size = 0;
                    fileInfo.md5 = String.Empty;
                    fileInfo.location =
                        (int)UpdateManager.EResLocation.StreamingAssetsClientCache;
                    m_downHelper.RemoveDownFile(file);


                    yield return StartCoroutine(m_downHelper.Load(fileInfo));


                }
                else
                {
                    yield return new WaitForFileDown(file, 5);

                }
            }
        }



        /// <summary>
        /// Tries to obtain the list three times, waiting 2 seconds after each failure; on the
        /// fourth loop check the count is 4, so it exits without calling onEnd, leaving m_isDowing
        /// true and the version unrecorded.
        /// </summary>
        IEnumerator OnStartSilentDown(System.Action onEnd)
        {
            UpdateManager updateManager = UpdateManager.Instance;


            UpdateFileInfoDic dataFileInfoLocal = updateManager.dataFileVersion;

            m_listResDown = null;
            int intTestCount = 0;
            while (null == m_listResDown)
            {
                intTestCount++;
                if (intTestCount > 3)
                {
                    yield break;
                }

                yield return StartCoroutine(GetDownFileList());
                if (null == m_listResDown)
                {
                    yield return new WaitForSeconds(2.0f);
                }
            }

            List<UpdateFileInfo> listDown = m_listResDown;
            m_intTotalNum = listDown.Count;

            if (0 < m_intTotalNum)
            {
                int intTestCount2 = 0;
                // Up to three download passes. After a pass with failures it waits 2 seconds,
                // rebuilds the list from listFail, clears listFail and retries; after the third
                // pass it moves on even if failures remain.
                while (true)
                {
                    intTestCount2++;
                    if (intTestCount2 > 3)
                    {
                        break;
                    }

                    m_downHelper.InsertDownList(listDown, 0, false);
                    yield return m_downHelper;
                    if (m_downHelper.listFail.Count == 0)
                    {
                        break;
                    }
                    else
                    {
                        yield return new WaitForSeconds(2.0f);
                        WaitForGetDownList waitforGetDownList = new
                            WaitForGetDownList(m_downHelper.listFail);
                        yield return waitforGetDownList;

                        listDown = waitforGetDownList.downList;
                        m_downHelper.listFail.Clear();
                        m_intTotalNum = listDown.Count;
                    }
                }


                // Runs only for a non-empty list; a write failure is only logged and onEnd is
                // still called.
                LockWaitforFileWrite waitforWriteAssetlistFile = new LockWaitforFileWrite(
                    ResourcePath.GetDecompressFilePath(
                        "assetlist"), dataFileInfoLocal);

                yield return waitforWriteAssetlistFile;

                if (!string.IsNullOrEmpty(waitforWriteAssetlistFile.error))
                {
                    Debug.LogError("save assetlist File failed! 3" + waitforWriteAssetlistFile.error);
                }


            }

            // Also reached for an empty list, so a client with nothing to fetch still records the
            // version.
            if (null != onEnd)
            {
                onEnd();
            }
        }
        /// <summary>
        /// Leaves m_listResDown null when the server asset is missing or empty, which the caller
        /// counts as a failed attempt. Otherwise the bytes are deserialized to UpdateFileInfoList
        /// and its listResDown is passed through WaitForGetDownList.
        /// </summary>
        IEnumerator GetDownFileList()
        {
            ABWwwLoader serverMd5Loder = new ABWwwLoader(
                ResourcePath.GetServerFilePath(assetDownListFileName), true, true);
            yield return StartCoroutine(serverMd5Loder.LoadAsync(null, -1));
            TextAsset objTxtServer = serverMd5Loder.MainAsset<TextAsset>();
            if (null == objTxtServer)
            {

                yield break;
            }

            if (objTxtServer.bytes.Length == 0)
            {
                serverMd5Loder.Unload(true);
                yield break;
            }

            // The bytes are taken before Unload(true) releases the loaded asset.
            byte[] byteMd5Server = objTxtServer.bytes;
            objTxtServer = null;
            serverMd5Loder.Unload(true);
            serverMd5Loder = null;

            WaitForSerialze<UpdateFileInfoList> waitforSerial = new WaitForSerialze<UpdateFileInfoList>(byteMd5Server);

            yield return waitforSerial;
            WaitForGetDownList waitforGetDownList = new WaitForGetDownList(waitforSerial.tObj.listResDown);
            yield return waitforGetDownList;
            m_listResDown = waitforGetDownList.downList;

        }

        /// <summary>
        /// Only the downloaded count is kept; intNum and file are ignored.
        /// </summary>
        void OnDownProcess(int intNum, int intHasDown, UpdateFileInfo file)
        {

            m_intCurNum = intHasDown;
        }

        /// <summary>
        /// Storing the current VersionNumber as SilentDownNumber makes a later
        /// StartSilentDown(false) skip the list for this version.
        /// </summary>
        void OnDownEnd()
        {
            m_isDowing = false;
            PlayerPrefs.SetString("SilentDownNumber", PlayerPrefs.GetString("VersionNumber"));
            Debug.Log("has down res sus!!!!!");
        }


        /// <summary>
        /// Every renderInterval seconds, computes fps as frames over elapsed real time and picks
        /// the limit: below 40 gives 2, below 50 gives 4, otherwise 6. Example: 22 frames in 0.5 s
        /// is 44 fps, so 4. renderLastInterval starts at 0, so the first sample spans from startup,
        /// not from when the component was added.
        /// </summary>
        void Update()
        {
            #region 高响应
            renderFrames++;
            float time = Time.realtimeSinceStartup;
            if (time > renderLastInterval + renderInterval)
            {
                renderfps = renderFrames / (time - renderLastInterval);
                renderFrames = 0;
                renderLastInterval = time;

                if (40f > renderfps)
                {
                    //低
                    intLimitDownCount = 2;
                }
                else if (50f > renderfps)
                {
                    //中
                    intLimitDownCount = 4;
                }
                else
                {
                    //高
                    intLimitDownCount = 6;
                }
                
            }
            #endregion
        }

        /// <summary>
        /// Backing field for Instance; null until Instance is first read.
        /// </summary>
        static SilentDownManager m_instance = null;
    }
}
