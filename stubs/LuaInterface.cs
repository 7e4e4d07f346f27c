// Stand-in for tolua's LuaInterface: the part of its API that the wraps, the binder and the start call,
// handing the Lua work on to KeraLua (Lua 5.4). A C# callback never raises a Lua error itself (a longjmp
// through .NET frames hangs the process): it returns an error mark that a small Lua function around it
// raises on the Lua side.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using KeraLua;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    public class MonoPInvokeCallbackAttribute : Attribute
    {
        /// <summary>
        /// This attribute does nothing here; in Unity's AOT builds it is what lets native code call
        /// the marked static method.
        /// </summary>
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public class NoToLuaAttribute : Attribute { }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    public class LuaState
    {
        // Classes are tables under their module; an object is a userdata whose metatable is its class,
        // whose lookups fall through to the base class. E marks an error returned by a C# function.
        const string Prelude = @"
local E, U, G, S, B = {}, {}, {}, {}, {}
local function wrap(f)
  return function(...)
    local r = table.pack(f(...))
    if rawequal(r[1], E) then error(r[2], 2) end
    return table.unpack(r, 1, r.n)
  end
end
local function index(c, o, k)
  repeat
    local g = G[c][k]
    if g then return g(o) end
    local v = rawget(c, k)
    if v ~= nil then return v end
    c = B[c]
  until not c
end
local function newindex(c, o, k, v)
  repeat
    if S[c][k] then return S[c][k](o, v) end
    if G[c][k] then error(""property '"" .. k .. ""' is read-only"", 2) end
    c = B[c]
  until not c
  error(""field or property '"" .. tostring(k) .. ""' does not exist"", 2)
end
local function class(path, name, base)
  local c = {}
  G[c], S[c], B[c] = {}, {}, base
  c.__index = function(o, k) return index(c, o, k) end
  c.__newindex = function(o, k, v) return newindex(c, o, k, v) end
  setmetatable(c, {__index = c.__index, __newindex = c.__newindex})
  if path then
    local m = _G
    for p in path:gmatch('[^.]+') do m[p] = m[p] or {}; m = m[p] end
    m[name] = c
  end
  return c
end
return E, U, class, function(c, k, f) rawset(c, k, wrap(f)) end,
  function(c, k, g, s) G[c][k] = wrap(g); S[c][k] = s and wrap(s) end";

        static readonly ConcurrentDictionary<IntPtr, LuaState> states = new();
        internal readonly Lua lua = new Lua();
        internal readonly int errorMark, objectTable;
        internal readonly List<object> objects = new();
        internal readonly Dictionary<object, int> ids = new(ReferenceEqualityComparer.Instance);
        internal readonly List<KeraLua.LuaFunction> natives = new();
        internal IntPtr current;
        readonly Dictionary<Type, LuaTable> classes = new();
        readonly LuaFunction newClass, regFunction, regVar;
        string module;
        LuaTable cls;

        public LuaState()
        {
            states[current = lua.Handle] = this;
            lua.LoadString(Prelude, "prelude");
            lua.PCall(0, 5, 0);
            regVar = new LuaFunction(this, lua, -1, true);
            regFunction = new LuaFunction(this, lua, -1, true);
            newClass = new LuaFunction(this, lua, -1, true);
            objectTable = lua.Ref(LuaRegistry.Index);
            errorMark = lua.Ref(LuaRegistry.Index);
            classes[typeof(object)] = (LuaTable)newClass.Call();
            regFunction.Call(classes[typeof(object)], "__tostring", (LuaCSFunction)ToLua.op_ToString);
        }

        internal static LuaState Get(Lua l) => states[l.MainThread.Handle];

        internal LuaTable ClassOf(Type t)
        {
            while (!classes.ContainsKey(t)) t = t.BaseType ?? typeof(object);
            return classes[t];
        }

        /// <summary>Runs a chunk and returns its first result.</summary>
        public object DoString(string chunk, string chunkName = "chunk")
        {
            if (lua.LoadString(chunk, chunkName) != LuaStatus.OK)
            {
                string message = lua.ToString(-1, false);
                lua.Pop(1);
                throw new LuaException(message);
            }
            return new LuaFunction(this, lua, -1, true).Call();
        }

        public void BeginModule(string name) => module = name;
        public void EndModule() => module = null;
        public void BeginClass(Type t, Type baseType, string name) { cls = (LuaTable)newClass.Call(module, name ?? t.Name, ClassOf(baseType)); classes[t] = cls; }
        public void RegFunction(string name, LuaCSFunction func) => regFunction.Call(cls, name, func);
        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set) => regVar.Call(cls, name, get, set);
        public void EndClass() => cls = null;
    }

    /// <summary>A Lua value held in the registry.</summary>
    public class LuaBaseRef
    {
        internal readonly LuaState state;
        internal readonly int reference;

        internal LuaBaseRef(LuaState state, Lua l, int index, bool pop = false)
        {
            this.state = state;
            l.PushCopy(index);
            reference = l.Ref(LuaRegistry.Index);
            if (pop) l.Remove(index);
        }
    }

    public class LuaTable : LuaBaseRef
    {
        internal LuaTable(LuaState state, Lua l, int index) : base(state, l, index) { }
    }

    public class LuaFunction : LuaBaseRef
    {
        internal LuaFunction(LuaState state, Lua l, int index, bool pop = false) : base(state, l, index, pop) { }

        /// <summary>Calls the function on the thread that runs Lua now and returns its first result.</summary>
        public object Call(params object[] args)
        {
            Lua l = Lua.FromIntPtr(state.current);
            int top = l.GetTop();
            l.RawGetInteger(LuaRegistry.Index, reference);
            foreach (object arg in args) ToLua.Push(l.Handle, arg);
            try
            {
                if (l.PCall(args.Length, 1, 0) != LuaStatus.OK) throw new LuaException(l.ToString(-1, false));
                return l.Type(-1) switch
                {
                    LuaType.Boolean => l.ToBoolean(-1),
                    LuaType.Number => l.ToNumber(-1),
                    LuaType.String => l.ToString(-1, false),
                    LuaType.Table => new LuaTable(state, l, -1),
                    LuaType.Function => new LuaFunction(state, l, -1),
                    _ => ToLua.ToObject(l.Handle, -1),
                };
            }
            finally
            {
                l.SetTop(top);
            }
        }
    }

    public static class DelegateTraits<T> where T : Delegate
    {
        /// <summary>A T that calls func, with self as its first argument when one is given.</summary>
        public static T Create(LuaFunction func, LuaTable self = null)
        {
            ParameterExpression[] ps = typeof(T).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            IEnumerable<Expression> args = ps.Select(p => (Expression)Expression.Convert(p, typeof(object)));
            if (self != null) args = args.Prepend(Expression.Constant(self, typeof(object)));
            return Expression.Lambda<T>(Expression.Call(Expression.Constant(func), typeof(LuaFunction).GetMethod("Call"),
                Expression.NewArrayInit(typeof(object), args)), ps).Compile();
        }
    }

    public static class LuaDLL
    {
        public static int lua_gettop(IntPtr L) => Lua.FromIntPtr(L).GetTop();
        public static void lua_pushstring(IntPtr L, string s) => Lua.FromIntPtr(L).PushString(s);
        public static void lua_pushboolean(IntPtr L, bool b) => Lua.FromIntPtr(L).PushBoolean(b);
        public static void lua_pushnumber(IntPtr L, double n) => Lua.FromIntPtr(L).PushNumber(n);

        /// <summary>
        /// This throws a C# exception for the caller's catch to turn into an error mark, where the
        /// C API's luaL_checknumber raises the Lua error itself and never returns.
        /// </summary>
        public static double luaL_checknumber(IntPtr L, int index) =>
            Lua.FromIntPtr(L).IsNumber(index) ? Lua.FromIntPtr(L).ToNumber(index) : throw ToLua.ArgError(L, index, "number");

        /// <summary>Throws; the C# function's catch hands the message to toluaL_exception.</summary>
        public static int luaL_throw(IntPtr L, string message) => throw new LuaException(message);

        /// <summary>Returns the error mark and the message (msg when o is null), for the Lua side to raise.</summary>
        public static int toluaL_exception(IntPtr L, Exception e, object o = null, string msg = null)
        {
            Lua l = Lua.FromIntPtr(L);
            l.RawGetInteger(LuaRegistry.Index, LuaState.Get(l).errorMark);
            l.PushString(o == null && msg != null ? msg : e.Message);
            return 2;
        }
    }

    public static class ToLua
    {
        internal static LuaException ArgError(IntPtr L, int index, string expected)
        {
            Lua l = Lua.FromIntPtr(L);
            return new LuaException($"bad argument #{index} ({expected} expected, got {l.TypeName(l.Type(index))})");
        }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int top = LuaDLL.lua_gettop(L);
            if (top != count) throw new LuaException($"no overload for method takes '{top}' arguments");
        }

        public static string CheckString(IntPtr L, int index) =>
            Lua.FromIntPtr(L).IsStringOrNumber(index) ? Lua.FromIntPtr(L).ToString(index, false) : throw ArgError(L, index, "string");

        public static byte[] CheckByteBuffer(IntPtr L, int index) =>
            Lua.FromIntPtr(L).IsString(index) ? Lua.FromIntPtr(L).ToBuffer(index, false) : ToObject(L, index) as byte[] ?? throw ArgError(L, index, "string");

        public static object CheckObject<T>(IntPtr L, int index) => CheckObject(L, index, typeof(T));

        public static object CheckObject(IntPtr L, int index, Type t)
        {
            object o = ToObject(L, index);
            return t.IsInstanceOfType(o) ? o : throw ArgError(L, index, t.Name);
        }

        public static LuaFunction CheckLuaFunction(IntPtr L, int index)
        {
            Lua l = Lua.FromIntPtr(L);
            return l.Type(index) == LuaType.Function ? new LuaFunction(LuaState.Get(l), l, index) : throw ArgError(L, index, "function");
        }

        public static LuaTable CheckLuaTable(IntPtr L, int index)
        {
            Lua l = Lua.FromIntPtr(L);
            return l.Type(index) == LuaType.Table ? new LuaTable(LuaState.Get(l), l, index) : throw ArgError(L, index, "table");
        }

        /// <summary>A delegate userdata, or a Lua function turned into T.</summary>
        public static T CheckDelegate<T>(IntPtr L, int index) where T : Delegate =>
            Lua.FromIntPtr(L).Type(index) == LuaType.Function ? DelegateTraits<T>.Create(CheckLuaFunction(L, index))
                : ToObject(L, index) as T ?? throw ArgError(L, index, typeof(T).Name);

        /// <summary>The C# object of the userdata at index, or null for any other value.</summary>
        public static object ToObject(IntPtr L, int index)
        {
            Lua l = Lua.FromIntPtr(L);
            LuaState s = LuaState.Get(l);
            index = l.AbsIndex(index);
            if (l.Type(index) != LuaType.UserData) return null;
            int id = Marshal.ReadInt32(l.ToUserData(index));
            l.RawGetInteger(LuaRegistry.Index, s.objectTable);
            l.RawGetInteger(-1, id);
            bool known = l.RawEqual(-1, index);
            l.Pop(2);
            return known ? s.objects[id] : null;
        }

        /// <summary>Pushes o as a userdata, the same one each time for the same object.</summary>
        public static void PushObject(IntPtr L, object o)
        {
            Lua l = Lua.FromIntPtr(L);
            LuaState s = LuaState.Get(l);
            if (o == null)
            {
                l.PushNil();
                return;
            }
            l.RawGetInteger(LuaRegistry.Index, s.objectTable);
            // An object stays in objects, ids and the registry table for the life of the state;
            // tolua drops the entry when Lua collects its userdata.
            if (!s.ids.TryGetValue(o, out int id))
            {
                s.ids[o] = id = s.objects.Count;
                s.objects.Add(o);
                Marshal.WriteInt32(l.NewUserData(4), id);
                Push(L, s.ClassOf(o.GetType()));
                l.SetMetaTable(-2);
                l.RawSetInteger(-2, id);
            }
            l.RawGetInteger(-1, id);
            l.Remove(-2);
        }

        public static void PushSealed(IntPtr L, object o) => PushObject(L, o);

        public static void Push(IntPtr L, object o)
        {
            Lua l = Lua.FromIntPtr(L);
            switch (o)
            {
                case null: l.PushNil(); break;
                case string s: l.PushString(s); break;
                case bool b: l.PushBoolean(b); break;
                case byte[] bytes: l.PushBuffer(bytes); break;
                case sbyte or byte or short or ushort or int or uint or long: l.PushInteger(Convert.ToInt64(o)); break;
                case float or double: l.PushNumber(Convert.ToDouble(o)); break;
                case LuaBaseRef r: l.RawGetInteger(LuaRegistry.Index, r.reference); break;
                case LuaCSFunction f:
                    LuaState state = LuaState.Get(l);
                    KeraLua.LuaFunction native = p =>
                    {
                        IntPtr caller = state.current;
                        state.current = p;
                        try { return f(p); }
                        catch (Exception e) { return LuaDLL.toluaL_exception(p, e); }
                        finally { state.current = caller; }
                    };
                    state.natives.Add(native);
                    l.PushCFunction(native);
                    break;
                default: PushObject(L, o); break;
            }
        }

        [MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
        public static int op_ToString(IntPtr L)
        {
            LuaDLL.lua_pushstring(L, ToObject(L, 1)?.ToString() ?? "nil");
            return 1;
        }
    }
}
