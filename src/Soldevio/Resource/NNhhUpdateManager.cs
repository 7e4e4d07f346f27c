using System.IO;
using LitJson;
using Soldevio.Core;

namespace Soldevio.Resource
{
    public class NNhhUpdateManager : Singleton<NNhhUpdateManager>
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
        public NNhhUpdateManager()
        {
            string path = NNhhResourcePath.FFeeGetDecompressFilePath("assetlist");
            dataFileVersion = File.Exists(path) ? JsonMapper.ToObject<UpdateFileInfoDic>(File.ReadAllText(path)) : new UpdateFileInfoDic();
        }

        public int FFeeGetResLocation(string name)
        {
            UpdateFileInfo file;
            return dataFileVersion.TryGetValue(name, out file) ? file.location : (int)EResLocation.StreamingAssets;
        }
    }
}
