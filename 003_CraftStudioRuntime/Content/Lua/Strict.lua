-- Reading or assigning a global that was never declared is an error. Globals that exist when
-- this file runs are declared, and so is a global first assigned from a chunk's top level or
-- from C#.

local getinfo, rawget, rawset, error, tostring = debug.getinfo, rawget, rawset, error, tostring
local declared = {}

-- What kind of function touched the global: "main", "Lua" or "C".
local function accessor()
    local info = getinfo( 3, "S" )
    return info and info.what or "C"
end

setmetatable( _G, {
    __newindex = function( t, name, value )
        if not declared[ name ] then
            local what = accessor()
            if what ~= "main" and what ~= "C" then
                error( "assign to undeclared variable '" .. tostring( name ) .. "'", 2 )
            end
            declared[ name ] = true
        end
        rawset( t, name, value )
    end,

    __index = function( t, name )
        if not declared[ name ] and accessor() ~= "C" then
            error( "variable '" .. tostring( name ) .. "' is not declared", 2 )
        end
        return rawget( t, name )
    end
} )
