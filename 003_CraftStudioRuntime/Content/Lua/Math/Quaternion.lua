-- A quaternion is a table { x, y, z, w } whose metatable is Quaternion.

Quaternion = {}
Quaternion.__index = Quaternion

-- Called with a nil self from C#.
function Quaternion:New( x, y, z, w )
    return setmetatable( { x = x, y = y, z = z, w = w }, Quaternion )
end

-- The rotation of angle degrees around axis.
function Quaternion:FromAxisAngle( axis, angle )
    local halfAngle = math.rad( angle ) / 2
    local s = math.sin( halfAngle )
    return Quaternion:New( axis.x * s, axis.y * s, axis.z * s, math.cos( halfAngle ) )
end

-- Spherical interpolation from a to b along the shortest arc.
function Quaternion.Slerp( a, b, factor )
    local cos = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w
    local sign = 1
    if cos < 0 then
        cos, sign = -cos, -1
    end

    local factorA, factorB
    if cos > 0.999999 then
        factorA, factorB = 1 - factor, sign * factor
    else
        local angle = math.acos( cos )
        local invSin = 1 / math.sin( angle )
        factorA = math.sin( ( 1 - factor ) * angle ) * invSin
        factorB = sign * math.sin( factor * angle ) * invSin
    end

    return Quaternion:New( factorA * a.x + factorB * b.x, factorA * a.y + factorB * b.y,
        factorA * a.z + factorB * b.z, factorA * a.w + factorB * b.w )
end
