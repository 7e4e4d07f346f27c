/*
 * Binds GameNetWork to Lua through ToLua. Register maps Lua names to the static callbacks below
 * and declares the class as derived from Singleton<GameNetWork>. Methods take the network object
 * in slot 1, read typed arguments after it and forward them, returning the count of values pushed
 * to Lua. bConnected and gameSocket are registered with no setter, so Lua can read them but not
 * assign them, while onSocketMessage and emptyBytes can be both read and written. Every callback
 * catches exceptions and raises them as Lua errors.
 */
using System;
using Soldevio.Core;
using LuaInterface;

public class Soldevio_Core_GameNetWorkWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(GameNetWork), typeof(Singleton<GameNetWork>), null);
		L.RegFunction("Clear", Clear);
		L.RegFunction("ConnectGame", ConnectGame);
		L.RegFunction("Disconnect", Disconnect);
		L.RegFunction("Update", Update);
		L.RegFunction("SendMessage", SendMessage);
		L.RegFunction("New", _CreateSoldevio_Core_GameNetWork);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.RegVar("onSocketMessage", get_onSocketMessage, set_onSocketMessage);
		L.RegVar("emptyBytes", get_emptyBytes, set_emptyBytes);
		L.RegVar("bConnected", get_bConnected, null);
		L.RegVar("gameSocket", get_gameSocket, null);
		L.EndClass();
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int _CreateSoldevio_Core_GameNetWork(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);
			// Only a call with no arguments constructs. Extra values, including nil, raise a Lua
			// error.
			if (count == 0)
			{
				GameNetWork obj = new GameNetWork();
				ToLua.PushObject(L, obj);
				return 1;
			}else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Soldevio.Core.GameNetWork.New");
			}
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Clear(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			GameNetWork obj = (GameNetWork)ToLua.CheckObject<GameNetWork>(L, 1);
			obj.Clear();
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int ConnectGame(IntPtr L)
	{
		try
		{
			// Three values including the object: the host string, then the port, which is
			// truncated from a Lua number to int.
			ToLua.CheckArgsCount(L, 3);
			GameNetWork obj = (GameNetWork)ToLua.CheckObject<GameNetWork>(L, 1);
			string url = ToLua.CheckString(L, 2);
			int port = (int)LuaDLL.luaL_checknumber(L, 3);
			obj.ConnectGame(url, port);
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Disconnect(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			GameNetWork obj = (GameNetWork)ToLua.CheckObject<GameNetWork>(L, 1);
			obj.Disconnect();
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Update(IntPtr L)
	{
		try
		{
			// Two frame times follow the object, the scaled delta first and then the unscaled one.
			// Both are narrowed from Lua's double to float.
			ToLua.CheckArgsCount(L, 3);
			GameNetWork obj = (GameNetWork)ToLua.CheckObject<GameNetWork>(L, 1);
			float dt = (float)LuaDLL.luaL_checknumber(L, 2);
			float unscaleDeltaTime = (float)LuaDLL.luaL_checknumber(L, 3);
			obj.Update(dt, unscaleDeltaTime);
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int SendMessage(IntPtr L)
	{
		try
		{
			// Two values send only the ushort id. Three values add a payload read by
			// CheckByteBuffer from slot 3. Any other count is a Lua error.
			int count = LuaDLL.lua_gettop(L);
			if (count == 2)
			{
				GameNetWork obj = (GameNetWork)ToLua.CheckObject<GameNetWork>(L, 1);
				ushort subScribeId = (ushort)LuaDLL.luaL_checknumber(L, 2);
				obj.SendMessage(subScribeId);
				return 0;
			}
			else if (count == 3)
			{
				GameNetWork obj = (GameNetWork)ToLua.CheckObject<GameNetWork>(L, 1);
				ushort subScribeId = (ushort)LuaDLL.luaL_checknumber(L, 2);
				byte[] bytes = ToLua.CheckByteBuffer(L, 3);
				obj.SendMessage(subScribeId, bytes);
				return 0;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to method: Soldevio.Core.GameNetWork.SendMessage");
			}
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_onSocketMessage(IntPtr L)
	{
		object o = null;
		try
		{
			// ToObject lets a nil receiver through as null. The property read then throws, and
			// toluaL_exception reports it with the nil-index message. The bConnected and
			// gameSocket getters below follow the same path.
			o = ToLua.ToObject(L, 1);
			GameNetWork obj = (GameNetWork)o;
			OnLuaSocketMessage ret = obj.onSocketMessage;
			ToLua.Push(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index onSocketMessage on a nil value");
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_emptyBytes(IntPtr L)
	{
		try
		{
			// emptyBytes is static, so no receiver is read from the stack.
			ToLua.Push(L, GameNetWork.emptyBytes);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_bConnected(IntPtr L)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(L, 1);
			GameNetWork obj = (GameNetWork)o;
			bool ret = obj.bConnected;
			LuaDLL.lua_pushboolean(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index bConnected on a nil value");
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_gameSocket(IntPtr L)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(L, 1);
			GameNetWork obj = (GameNetWork)o;
			TcpSocketClient ret = obj.gameSocket;
			ToLua.PushObject(L, ret);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index gameSocket on a nil value");
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_onSocketMessage(IntPtr L)
	{
		object o = null;
		try
		{
			o = ToLua.ToObject(L, 1);
			GameNetWork obj = (GameNetWork)o;
			// Slot 2 must convert to an OnLuaSocketMessage delegate, which replaces the handler
			// previously held by this object.
			OnLuaSocketMessage arg0 = (OnLuaSocketMessage)ToLua.CheckDelegate<OnLuaSocketMessage>(L, 2);
			obj.onSocketMessage = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index onSocketMessage on a nil value");
		}
	}
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_emptyBytes(IntPtr L)
	{
		try
		{
			// The byte buffer from slot 2 replaces the static array, which is shared by every
			// GameNetWork rather than held per object.
			byte[] arg0 = ToLua.CheckByteBuffer(L, 2);
			GameNetWork.emptyBytes = arg0;
			return 0;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
