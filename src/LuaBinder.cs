/*
 * Registers two wrap classes while the Soldevio.Core module is open.
 */
using LuaInterface;

public static class LuaBinder
{
    public static void Bind(LuaState L)
    {
        L.BeginModule("Soldevio.Core");
        Soldevio_Core_GameModelPoolWrap.Register(L);
        Soldevio_Core_GameNetWorkWrap.Register(L);
        L.EndModule();
    }
}
