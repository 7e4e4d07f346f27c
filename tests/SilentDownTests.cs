using System;
using System.IO;
using System.Linq;
using LitJson;
using Soldevio.Resource;
using UnityEngine;
using Xunit;

public class SilentDownTests : GameTest
{
    /// <summary>
    /// This is the shared singleton, so anything GameTest does not reset carries over from earlier
    /// tests.
    /// </summary>
    SilentDownManager manager = SilentDownManager.Instance;

    /// <summary>
    /// The Serve calls in the arguments run first, so the files are on the server before the list
    /// naming them is written.
    /// </summary>
    void ServeList(params UpdateFileInfo[] files) =>
        Serve("assetlistdown", JsonMapper.ToJson(new UpdateFileInfoList { listResDown = files.ToList() }));

    /// <summary>Starts the download of a new version as the start does, and plays it to its end.</summary>
    static string StartUpdate()
    {
        // A new GUID for each call means a version finished in an earlier test is never taken as
        // already done.
        string version = Guid.NewGuid().ToString();
        PlayerPrefs.SetString("VersionNumber", version);
        UpdateParmsData.isUpdate = true;
        SilentDownManager.Instance.StartSilentDown();
        RunFrames();
        return version;
    }

    [Fact]
    public void DownloadsTheServerListAndRetriesAWrongMd5()
    {
        ServeList(Serve("ui/a.txt", "a"), Serve("b.txt", "b"), Serve("c.txt", "c", wrongMd5: true));
        string version = StartUpdate();
        Assert.True(IsLocal("ui/a.txt") && IsLocal("b.txt"));
        Assert.False(IsLocal("c.txt"));
        // Three entries, with c.txt never matching its md5, are expected to give intTotalNum a
        // value of 5.
        Assert.Equal(5, manager.intTotalNum);
        string saved = File.ReadAllText(ResourcePath.GetDecompressFilePath("assetlist"));
        // The saved assetlist names only the files that arrived intact; the keys are sorted so the
        // order does not matter.
        Assert.Equal(["b.txt", "ui/a.txt"], JsonMapper.ToObject<UpdateFileInfoDic>(saved).Keys.Order());
        Assert.Equal(version, PlayerPrefs.GetString("SilentDownNumber"));
    }

    [Fact]
    public void WithoutAServerListItEndsUnfinished()
    {
        // Without an assetlistdown on the server, the version is not recorded and no assetlist is
        // written.
        Assert.NotEqual(StartUpdate(), PlayerPrefs.GetString("SilentDownNumber"));
        Assert.False(IsLocal("assetlist"));
    }

    [Fact]
    public void AFinishedVersionIsSkippedUnlessTheListIsAlwaysAsked()
    {
        ServeList();
        StartUpdate();
        ServeList(Serve("d.txt", "d"));
        // Passing false skips the list because this version is already finished; the default call
        // below asks for it again and fetches d.txt.
        manager.StartSilentDown(false);
        RunFrames();
        Assert.False(IsLocal("d.txt"));
        manager.StartSilentDown();
        RunFrames();
        Assert.True(IsLocal("d.txt"));
    }

    [Fact]
    public void StopEndsTheDownloadAndLaterDownFileCalls()
    {
        ServeList(Serve("e.txt", "e"));
        // The location Server marks e.txt as still waiting on the server.
        UpdateManager.Instance.dataFileVersion["e.txt"] = new UpdateFileInfo { name = "e.txt", location = (int)UpdateManager.EResLocation.Server };
        UpdateParmsData.isUpdate = true;
        manager.StartSilentDown();
        manager.StopSilentDown();
        manager.DownFile(["e.txt"]);
        // Stop, called right after Start, has to leave no coroutine running even after the later
        // DownFile call.
        Assert.False(MonoBehaviour.Frame());
        Assert.False(IsLocal("e.txt"));
    }

    [Fact]
    public void DownFileFetchesOnlyFilesStillOnTheServer()
    {
        Serve("f.txt", "f");
        Serve("g.txt", "g");
        UpdateManager.Instance.dataFileVersion["f.txt"] = new UpdateFileInfo { name = "f.txt", location = (int)UpdateManager.EResLocation.Server };
        // isUpdate is false, and only f.txt has a server entry in dataFileVersion, so g.txt must
        // stay unfetched.
        UpdateParmsData.isUpdate = false;
        manager.StartSilentDown();
        manager.DownFile(["f.txt", "g.txt"]);
        RunFrames();
        Assert.True(IsLocal("f.txt"));
        Assert.False(IsLocal("g.txt"));
    }

    [Fact]
    public void DownFileSynFetchesOneFileAtOnce()
    {
        Serve("h.txt", "h");
        // DownFileSyn is an enumerator, so it is run here as a coroutine on the manager and played
        // out by RunFrames.
        manager.StartCoroutine(manager.DownFileSyn("h.txt"));
        RunFrames();
        Assert.True(IsLocal("h.txt"));
    }
}
