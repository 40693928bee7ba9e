using NLua;

namespace CraftStudioRuntime.InGame
{
    /// <summary>
    /// Lua.NewTable() giving back the new table, which NLua only makes under a global path.
    /// </summary>
    internal static class LuaExtensions
    {
        public static LuaTable NewTable(this Lua _lua)
        {
            return (LuaTable)_lua.DoString("return {}")[0];
        }
    }
}
