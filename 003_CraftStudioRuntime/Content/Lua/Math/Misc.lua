-- Math functions that the API's own Lua and visual scripts call, beside Lua's math library.

-- Lua 5.4 has neither math.pow nor math.atan2.
function math.pow( x, y )
    return x ^ y
end

function math.atan2( y, x )
    return math.atan( y, x )
end

function math.round( value )
    return math.floor( value + 0.5 )
end

function math.clamp( value, min, max )
    return math.max( min, math.min( max, value ) )
end

-- A random number from min up to max, not a whole one as math.random gives.
function math.randomrange( min, max )
    return min + math.random() * ( max - min )
end
