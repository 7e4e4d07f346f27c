using System.Collections.Generic;

namespace Soldevio.Resource
{
    public class UpdateFileInfo
    {
        public string name;
        public int size;
        // Of the file's bytes, in hex; empty when it is not checked.
        public string md5;
        public int location;
    }

    /// <summary>
    /// The local table of files, by name, saved as "assetlist".
    /// </summary>
    public class UpdateFileInfoDic : Dictionary<string, UpdateFileInfo>
    {
    }

    /// <summary>
    /// The server's file list, "assetlistdown".
    /// </summary>
    public class UpdateFileInfoList
    {
        public List<UpdateFileInfo> listResDown;
    }

    public static class UpdateParmsData
    {
        public static bool isUpdate;
    }
}
