/*
 * Checks, through a fresh Lua state with the bindings loaded, that the pool and network types can
 * be reached from Lua under Soldevio.Core. It also checks that each listed misuse ends in a
 * LuaException whose message ends with the expected text: a wrong constructor argument, a wrong
 * argument count, a wrong argument type, writing bConnected, or reading dicLiveAcross from the
 * type.
 */
using LuaInterface;
using Xunit;

public class BindingTests : GameTest
{
    [Fact]
    public void BindsThePoolAndTheNetworkUnderSoldevioCore()
    {
        Assert.Equal("Soldevio.Core.GameModelPool Soldevio.Core.GameNetWork", NewLua().DoString(
            "return tostring(Soldevio.Core.GameModelPool.New()) .. ' ' .. tostring(Soldevio.Core.GameNetWork.New())"));
    }

    [Theory]
    [InlineData("Pool.New(1)", "invalid arguments to ctor method: Soldevio.Core.GameModelPool.New")]
    [InlineData("Pool.GetPath('hero')", "no overload for method takes '1' arguments")]
    [InlineData("Pool.New():HaveSeed('hero', 'one')", "bad argument #3 (number expected, got string)")]
    [InlineData("Net.New().bConnected = false", "property 'bConnected' is read-only")]
    [InlineData("return Pool.dicLiveAcross", "attempt to index dicLiveAcross on a nil value")]
    public void WrongCallsRaiseLuaErrors(string chunk, string message)
    {
        // The first line sets the globals Pool and Net, so each InlineData chunk can use the short
        // names.
        LuaException e = Assert.Throws<LuaException>(() => NewLua().DoString(
            "Pool, Net = Soldevio.Core.GameModelPool, Soldevio.Core.GameNetWork\n" + chunk));
        // Only the end of the message is compared, so any prefix on the message does not affect
        // the test.
        Assert.EndsWith(message, e.Message);
    }
}
