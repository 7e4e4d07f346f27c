/*
 * Turns a resource name into its path under Application.persistentDataPath and into its address on
 * the server; ExistsLocalFile tests the local path.
 */
using System.IO;
using UnityEngine;

namespace Soldevio.Resource
{
    public static class ResourcePath
    {
        /// <summary>
        /// The resource server's address, http:// or file://; a setting.
        /// </summary>
        public static string strServerUrl = "";

        public static string GetDecompressFilePath(string name)
        {
            return Path.Combine(Application.persistentDataPath, name);
        }

        public static string GetServerFilePath(string name)
        {
            // TrimEnd removes any trailing slashes on strServerUrl, so exactly one slash joins it
            // to name.
            return strServerUrl.TrimEnd('/') + "/" + name;
        }

        public static bool ExistsLocalFile(string name)
        {
            return File.Exists(GetDecompressFilePath(name));
        }
    }
}
