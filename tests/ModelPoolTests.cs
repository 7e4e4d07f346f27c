using System.Collections.Generic;
using System.Threading;
using LuaInterface;
using Soldevio.Core;
using Xunit;

public class ModelPoolTests : GameTest
{
    [Fact]
    public void SeedsGetsFreesAndReusesModelsFromLua()
    {
        WriteLocal("model/role/hero.ab", "hero");
        LuaState L = NewLua();
        L.DoString(@"Pool = Soldevio.Core.GameModelPool
            pool = Pool.New()
            assert(not pool:HaveSeed('hero', 1))
            owner = {}
            pool:SeedModel('hero', 1, Pool.GetSeedFinish(function(self, ok) seeded = self == owner and ok end, owner))");
        RunFrames();
        // a is taken with the GetModeFinish wrapper, and the assert needs GetModel to return true.
        // b asks with depr 7 while a is still out, so it must differ from a. After FreeModel(a), c
        // must get a back, which shows the model is reused.
        Assert.Equal(true, L.DoString(@"assert(seeded and pool:HaveSeed('hero', 1))
            local a, b, c
            assert(pool:GetModel('hero', 1, Pool.GetModeFinish(function(m) a = m end)))
            pool:GetModel('hero', 1, function(m) b = m end, 7)
            pool:FreeModel(a)
            pool:GetModel('hero', 1, function(m) c = m end)
            return a ~= b and c == a"));
    }

    [Fact]
    public void FetchesAMissingModelFromTheServerOrHandsOnNull()
    {
        Serve("model/effect/fire.ab", "fire");
        GameModelPool pool = new GameModelPool();
        GameModelItem fire = null, none = new GameModelItem();
        // GetModel returns false for a model that is not ready yet; fire is only on the server at
        // this point.
        Assert.False(pool.GetModel("fire", 2, item => fire = item));
        // none starts non-null, so the null asserted after the frames shows the callback ran and
        // handed on null for a name found nowhere.
        Assert.False(pool.GetModel("none", 2, item => none = item));
        RunFrames();
        Assert.True(IsLocal("model/effect/fire.ab"));
        Assert.NotNull(fire.gameObject);
        Assert.Null(none);
    }

    [Fact]
    public void DestroyAllKeepsLiveAcrossAndDeprAndFreedModelsAreCleared()
    {
        WriteLocal("model/role/hero.ab", "hero");
        WriteLocal("model/scene/tree.ab", "tree");
        GameModelPool pool = new GameModelPool();
        // Listing tree under key 0 keeps it through the DestroyAll() call without an argument.
        pool.dicLiveAcross[0] = new List<string> { "tree" };
        GameModelItem Get(string reference, int level, int depr = 0)
        {
            GameModelItem got = null;
            pool.GetModel(reference, level, item => got = item, depr);
            RunFrames();
            return got;
        }
        GameModelItem hero = Get("hero", 1), tree = Get("tree", 0), marked = Get("hero", 1, 7);

        // With 7, only the item taken with depr 7 loses its object; hero stays. The call without
        // an argument then clears hero and its seed, but not tree.
        pool.DestroyAll(7);
        Assert.Null(marked.gameObject);
        Assert.NotNull(hero.gameObject);
        pool.DestroyAll();
        Assert.Null(hero.gameObject);
        Assert.False(pool.HaveSeed("hero", 1));
        Assert.NotNull(tree.gameObject);

        // With the clear time at 0 and a 20 ms sleep, the freed tree expires, so the next Get
        // builds a new item and the old one's object is gone.
        GameModelPool.fltAutoClearTime = 0;
        pool.FreeModel(tree);
        Thread.Sleep(20);
        Assert.NotSame(tree, Get("tree", 0));
        Assert.Null(tree.gameObject);
        pool.UnLoad("tree", 0);
        Assert.False(pool.HaveSeed("tree", 0));
    }
}
