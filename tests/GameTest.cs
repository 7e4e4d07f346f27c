using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LuaInterface;
using Soldevio.Core;
using Soldevio.Resource;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own local folder and file:// resource server; the engine's state is shared.
/// </summary>
public abstract class GameTest
{
    readonly string server = Directory.CreateTempSubdirectory().FullName;

    protected GameTest()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        ResourcePath.strServerUrl = new Uri(server).AbsoluteUri;
        UpdateManager.Instance.dataFileVersion.Clear();
        // This is set back to 60 because a pool test lowers it to 0 to make freed models expire.
        GameModelPool.fltAutoClearTime = 60;
    }

    protected static LuaState NewLua()
    {
        LuaState L = new LuaState();
        LuaBinder.Bind(L);
        return L;
    }

    /// <summary>Plays frames until no coroutine is left.</summary>
    protected static void RunFrames()
    {
        // Frame reports whether a coroutine is still running; with a 10 ms sleep between frames,
        // the loop gives up after 2000 frames, about 20 seconds.
        for (int i = 0; MonoBehaviour.Frame(); i++)
        {
            Assert.True(i < 2000, "coroutines still running");
            Thread.Sleep(10);
        }
    }

    protected static bool IsLocal(string name) => ResourcePath.ExistsLocalFile(name);

    protected static void WriteLocal(string name, string text)
    {
        string path = ResourcePath.GetDecompressFilePath(name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>Puts a file on the server and returns its entry for assetlistdown.</summary>
    protected UpdateFileInfo Serve(string name, string text, bool wrongMd5 = false)
    {
        string path = Path.Combine(server, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        // With wrongMd5 set, the entry carries a fixed md5 instead of the text's hash; otherwise
        // the value is the uppercase hex MD5 of the UTF-8 bytes.
        string md5 = wrongMd5 ? "00000000000000000000000000000000" : Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        // size is the character count, which equals the byte count only for ASCII text such as the
        // one-letter files the tests use.
        return new UpdateFileInfo { name = name, size = text.Length, md5 = md5, location = (int)UpdateManager.EResLocation.StreamingAssetsClientCache };
    }
}
