using System.IO;
using UnityEngine;

namespace Soldevio.Resource
{
    public static class NNhhResourcePath
    {
        /// <summary>
        /// The resource server's address, http:// or file://; a setting.
        /// </summary>
        public static string oOppstrServerUrl = "";

        public static string FFeeGetDecompressFilePath(string name)
        {
            return Path.Combine(Application.persistentDataPath, name);
        }

        public static string FFeeGetServerFilePath(string name)
        {
            return oOppstrServerUrl.TrimEnd('/') + "/" + name;
        }

        public static bool FFeeExitsLocalFile(string name)
        {
            return File.Exists(FFeeGetDecompressFilePath(name));
        }
    }
}
