using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;

namespace Soldevio.Resource
{
    /// <summary>
    /// Waits until the file is on disk, timeOut seconds at the most.
    /// </summary>
    public class WaitForFileDown : CustomYieldInstruction
    {
        readonly string m_strFile;
        readonly float m_fltEnd;

        public WaitForFileDown(string file, float timeOut)
        {
            m_strFile = file;
            m_fltEnd = Time.realtimeSinceStartup + timeOut;
        }

        public override bool keepWaiting
        {
            get { return !ResourcePath.ExistsLocalFile(m_strFile) && Time.realtimeSinceStartup < m_fltEnd; }
        }
    }

    /// <summary>
    /// Keeps the files that are not on disk, or whose md5 differs from the local table.
    /// </summary>
    public class WaitForGetDownList : CustomYieldInstruction
    {
        public List<UpdateFileInfo> downList;

        public WaitForGetDownList(List<UpdateFileInfo> list)
        {
            UpdateFileInfoDic dataFileVersion = UpdateManager.Instance.dataFileVersion;
            UpdateFileInfo local;
            downList = list.FindAll(file => !ResourcePath.ExistsLocalFile(file.name)
                || !dataFileVersion.TryGetValue(file.name, out local) || local.md5 != file.md5);
        }

        public override bool keepWaiting
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Saves the table as JSON at path; error tells why it failed.
    /// </summary>
    public class LockWaitforFileWrite : CustomYieldInstruction
    {
        public string error;

        public LockWaitforFileWrite(string path, UpdateFileInfoDic table)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonMapper.ToJson(table));
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public override bool keepWaiting
        {
            get { return false; }
        }
    }

    public class WaitForSerialze<T> : CustomYieldInstruction
    {
        public T tObj;

        public WaitForSerialze(byte[] bytes)
        {
            tObj = JsonMapper.ToObject<T>(Encoding.UTF8.GetString(bytes));
        }

        public override bool keepWaiting
        {
            get { return false; }
        }
    }
}
