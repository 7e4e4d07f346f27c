/*
 * Exposes GameModelPool to Lua through ToLua. Register declares the class as deriving from
 * Singleton<GameModelPool> on the Lua side and maps each Lua name to one of the static callbacks
 * below. Every callback reads its arguments from the Lua stack, calls the matching C# member and
 * returns how many values it pushed back: 1 means one result and 0 means none. Instance methods
 * expect the pool object in slot 1, as a colon call supplies it. GetPoolType, GetPath and
 * fltAutoClearTime work without an object. An exception thrown inside a callback is raised as a
 * Lua error by toluaL_exception instead of escaping into native code.
 */
using System;
using System.Collections.Generic;
using Soldevio.Core;
using LuaInterface;

public class Soldevio_Core_GameModelPoolWrap
{
	public static void Register(LuaState L)
	{
		// BeginClass opens the class table and EndClass closes it, so every RegFunction and RegVar
		// has to sit between the two. RegVar binds a getter and a setter to one name, so Lua reads
		// and writes it like a field.
		L.BeginClass(typeof(GameModelPool), typeof(Singleton<GameModelPool>), null);
		L.RegFunction("GetPoolType", GetPoolType);
		L.RegFunction("GetPath", GetPath);
		L.RegFunction("HaveSeed", HaveSeed);
		L.RegFunction("SeedModel", SeedModel);
		L.RegFunction("GetModel", GetModel);
		L.RegFunction("FreeModel", FreeModel);
		L.RegFunction("DestroyModel", DestroyModel);
		L.RegFunction("UnLoad", UnLoad);
		L.RegFunction("DestroyAll", DestroyAll);
		L.RegFunction("New", _CreateSoldevio_Core_GameModelPool);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.RegVar("fltAutoClearTime", get_fltAutoClearTime, set_fltAutoClearTime);
		L.RegVar("dicLiveAcross", get_dicLiveAcross, set_dicLiveAcross);
		// These two names are delegate factories rather than pool methods. Lua calls them to turn
		// a function into the callback types that SeedModel and GetModel expect.
		L.RegFunction("GetSeedFinish", Soldevio_Core_GameModelPool_GetSeedFinish);
		L.RegFunction("GetModeFinish", Soldevio_Core_GameModelPool_GetModeFinish);
		L.EndClass();
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int _CreateSoldevio_Core_GameModelPool(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// The constructor takes no arguments. Any value on the stack, even an explicit nil,
			// raises a Lua error instead.
			if (count == 0)
			{
				GameModelPool obj = new GameModelPool();
				ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Soldevio.Core.GameModelPool.New");
			}
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int GetPoolType(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 1);
			// No pool object is read, because GetPoolType is called on the class itself. The int
			// cast truncates the Lua number toward zero, so a level of 2.9 becomes 2.
			int level = (int)LuaDLL.luaL_checknumber(L, 1);
			GameModelPool.PoolTypeVo o = GameModelPool.GetPoolType(level);
			ToLua.PushObject(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int GetPath(IntPtr L)
	{
		try
		{
			// Static like GetPoolType: the reference string is in slot 1 and the level in slot 2.
			ToLua.CheckArgsCount(L, 2);
			string reference = ToLua.CheckString(L, 1);
			int level = (int)LuaDLL.luaL_checknumber(L, 2);
			string o = GameModelPool.GetPath(reference, level);
			LuaDLL.lua_pushstring(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int HaveSeed(IntPtr L)
	{
		try
		{
			// The count includes the pool object, so a colon call such as pool:HaveSeed(ref,
			// level) supplies all three values.
			ToLua.CheckArgsCount(L, 3);
			GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
			string reference = ToLua.CheckString(L, 2);
			int level = (int)LuaDLL.luaL_checknumber(L, 3);
			bool o = obj.HaveSeed(reference, level);
			LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int SeedModel(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 4);
			GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
			string reference = ToLua.CheckString(L, 2);
			int level = (int)LuaDLL.luaL_checknumber(L, 3);
			// Slot 4 must convert to a GetSeedFinish delegate. The wrapper pushes no result, so
			// Lua learns the outcome only through that delegate.
			GameModelPool.GetSeedFinish finish = (GameModelPool.GetSeedFinish)ToLua.CheckDelegate<GameModelPool.GetSeedFinish>(L, 4);
			obj.SeedModel(reference, level, finish);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int GetModel(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// The argument count chooses the overload. Four values call GetModel without depr,
			// five pass depr as an extra truncated int, and any other count raises a Lua error.
			// Both overloads push back a bool.
			if (count == 4)
			{
				GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
				string reference = ToLua.CheckString(L, 2);
				int level = (int)LuaDLL.luaL_checknumber(L, 3);
				GameModelPool.GetModeFinish finish = (GameModelPool.GetModeFinish)ToLua.CheckDelegate<GameModelPool.GetModeFinish>(L, 4);
				bool o = obj.GetModel(reference, level, finish);
				LuaDLL.lua_pushboolean(L, o);
				return 1;
			}
			else if (count == 5)
			{
				GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
				string reference = ToLua.CheckString(L, 2);
				int level = (int)LuaDLL.luaL_checknumber(L, 3);
				GameModelPool.GetModeFinish finish = (GameModelPool.GetModeFinish)ToLua.CheckDelegate<GameModelPool.GetModeFinish>(L, 4);
				int depr = (int)LuaDLL.luaL_checknumber(L, 5);
				bool o = obj.GetModel(reference, level, finish, depr);
				LuaDLL.lua_pushboolean(L, o);
				return 1;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to method: Soldevio.Core.GameModelPool.GetModel");
			}
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int FreeModel(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
			// The model must be a GameModelItem userdata; nil or another type fails the check
			// and raises a Lua error.
			GameModelItem model = (GameModelItem)ToLua.CheckObject<GameModelItem>(L, 2);
			obj.FreeModel(model);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int DestroyModel(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
			// Same argument shape and checks as FreeModel, but the item is handed to DestroyModel.
			GameModelItem model = (GameModelItem)ToLua.CheckObject<GameModelItem>(L, 2);
			obj.DestroyModel(model);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int UnLoad(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 3);
			GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
			string reference = ToLua.CheckString(L, 2);
			int level = (int)LuaDLL.luaL_checknumber(L, 3);
			obj.UnLoad(reference, level);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int DestroyAll(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);

			// One value, the pool alone, calls the parameterless DestroyAll. Two values add an int
			// depr, as in pool:DestroyAll(1). Any other count is a Lua error.
			if (count == 1)
			{
				GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
				obj.DestroyAll();
				return 0;
			}
			else if (count == 2)
			{
				GameModelPool obj = (GameModelPool)ToLua.CheckObject<GameModelPool>(L, 1);
				int depr = (int)LuaDLL.luaL_checknumber(L, 2);
				obj.DestroyAll(depr);
				return 0;
			}
			else
			{
				return LuaDLL.luaL_throw(L, "invalid arguments to method: Soldevio.Core.GameModelPool.DestroyAll");
			}
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_fltAutoClearTime(IntPtr L)
	{
		try
		{
			// fltAutoClearTime is a static field, so no object is read from the stack. The float
			// widens to a Lua number.
			LuaDLL.lua_pushnumber(L, GameModelPool.fltAutoClearTime);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int get_dicLiveAcross(IntPtr L)
	{
		object o = null;

		try
		{
			// ToObject is used instead of CheckObject, so a nil receiver comes through as null.
			// The field access then throws, and passing o to toluaL_exception lets the error carry
			// the nil-index message.
			o = ToLua.ToObject(L, 1);
			GameModelPool obj = (GameModelPool)o;
			Dictionary<int, List<string>> ret = obj.dicLiveAcross;
			ToLua.PushSealed(L, ret);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index dicLiveAcross on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_fltAutoClearTime(IntPtr L)
	{
		try
		{
			// The new value is in slot 2. Slot 1 holds the receiver of the assignment and is
			// ignored for this static field. The double is narrowed to float.
			float arg0 = (float)LuaDLL.luaL_checknumber(L, 2);
			GameModelPool.fltAutoClearTime = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int set_dicLiveAcross(IntPtr L)
	{
		object o = null;

		try
		{
			o = ToLua.ToObject(L, 1);
			GameModelPool obj = (GameModelPool)o;
			// The value in slot 2 is checked against Dictionary<int, List<string>> before the
			// instance field is replaced. Errors go through the same nil-receiver path as the
			// getter.
			Dictionary<int, List<string>> arg0 = (Dictionary<int, List<string>>)ToLua.CheckObject(L, 2, typeof(Dictionary<int, List<string>>));
			obj.dicLiveAcross = arg0;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, o, "attempt to index dicLiveAcross on a nil value");
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Soldevio_Core_GameModelPool_GetSeedFinish(IntPtr L)
	{
		try
		{
			int count = LuaDLL.lua_gettop(L);
			LuaFunction func = ToLua.CheckLuaFunction(L, 1);

			// Builds a GetSeedFinish from the Lua function in slot 1. With only the function, the
			// delegate calls it plainly. With any second value, slot 2 must be a table, which is
			// bound as self so that a method defined with a colon receives its owner. Values after
			// slot 2 are ignored.
			if (count == 1)
			{
				Delegate arg0 = DelegateTraits<GameModelPool.GetSeedFinish>.Create(func);
				ToLua.Push(L, arg0);
			}
			else
			{
				LuaTable self = ToLua.CheckLuaTable(L, 2);
				Delegate arg0 = DelegateTraits<GameModelPool.GetSeedFinish>.Create(func, self);
				ToLua.Push(L, arg0);
			}

			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int Soldevio_Core_GameModelPool_GetModeFinish(IntPtr L)
	{
		try
		{
			// Same pattern as the GetSeedFinish factory, producing a GetModeFinish delegate of the
			// kind GetModel accepts in slot 4.
			int count = LuaDLL.lua_gettop(L);
			LuaFunction func = ToLua.CheckLuaFunction(L, 1);

			if (count == 1)
			{
				Delegate arg0 = DelegateTraits<GameModelPool.GetModeFinish>.Create(func);
				ToLua.Push(L, arg0);
			}
			else
			{
				LuaTable self = ToLua.CheckLuaTable(L, 2);
				Delegate arg0 = DelegateTraits<GameModelPool.GetModeFinish>.Create(func, self);
				ToLua.Push(L, arg0);
			}

			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
