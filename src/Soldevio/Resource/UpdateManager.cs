/*
 * Reads the file table once, on the first Instance access, and answers where a resource lives.
 */
using System.IO;
using LitJson;
using Soldevio.Core;

namespace Soldevio.Resource
{
    public class UpdateManager : Singleton<UpdateManager>
    {
        public enum EResLocation
        {
            StreamingAssets = 0,
            Server = 1,
            StreamingAssetsClientCache = 2,
        }

        public UpdateFileInfoDic dataFileVersion;

        /// <summary>
        /// Loads the local table that the last download saved.
        /// </summary>
        public UpdateManager()
        {
            string path = ResourcePath.GetDecompressFilePath("assetlist");
            dataFileVersion = File.Exists(path) ? JsonMapper.ToObject<UpdateFileInfoDic>(File.ReadAllText(path)) : new UpdateFileInfoDic();
        }

        public int GetResLocation(string name)
        {
            UpdateFileInfo file;
            // A name missing from the table counts as StreamingAssets, 0. A downloaded one reads
            // StreamingAssetsClientCache, 2, as DownResHelper records it.
            return dataFileVersion.TryGetValue(name, out file) ? file.location : (int)EResLocation.StreamingAssets;
        }
    }
}
