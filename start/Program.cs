// The host's part, as Unity's player and tolua's client do it: binds the game code to Lua, runs the Lua
// file, starts the silent download when a resource server is given, and plays frames.
using System;
using System.IO;
using System.Threading;
using LuaInterface;
using Soldevio.Resource;
using UnityEngine;

LuaState lua = new LuaState();
LuaBinder.Bind(lua);
try
{
    if (args.Length > 1)
    {
        ResourcePath.strServerUrl = args[1];
        UpdateParmsData.isUpdate = true;
        SilentDownManager.Instance.StartSilentDown();
    }
    lua.DoString(File.ReadAllText(args[0]), "@" + args[0]);
    LuaFunction update = lua.DoString("return Update") as LuaFunction;
    bool isRunning = true;
    for (float last = Time.realtimeSinceStartup; isRunning | MonoBehaviour.Frame(); Thread.Sleep(33))
    {
        float deltaTime = Time.realtimeSinceStartup - last;
        last += deltaTime;
        isRunning = null != update && !false.Equals(update.Call(deltaTime, deltaTime));
    }
    return 0;
}
catch (LuaException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
