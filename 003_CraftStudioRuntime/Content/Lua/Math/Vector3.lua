-- A vector is a table { x, y, z } whose metatable is Vector3.

Vector3 = {}
Vector3.__index = Vector3

-- Given one number, all three components take it. Called with a nil self from C#.
function Vector3:New( x, y, z )
    if y == nil then
        y, z = x, x
    end
    return setmetatable( { x = x, y = y, z = z }, Vector3 )
end

Vector3.UnitX = Vector3:New( 1, 0, 0 )
Vector3.UnitZ = Vector3:New( 0, 0, 1 )

function Vector3.__add( a, b )
    return Vector3:New( a.x + b.x, a.y + b.y, a.z + b.z )
end

function Vector3.__sub( a, b )
    return Vector3:New( a.x - b.x, a.y - b.y, a.z - b.z )
end

function Vector3.__unm( a )
    return Vector3:New( -a.x, -a.y, -a.z )
end

-- A vector times a number (either way round), or two vectors component by component.
function Vector3.__mul( a, b )
    if type( a ) == "number" then
        return Vector3:New( a * b.x, a * b.y, a * b.z )
    elseif type( b ) == "number" then
        return Vector3:New( a.x * b, a.y * b, a.z * b )
    end
    return Vector3:New( a.x * b.x, a.y * b.y, a.z * b.z )
end

function Vector3.__div( a, b )
    if type( b ) == "number" then
        return Vector3:New( a.x / b, a.y / b, a.z / b )
    end
    return Vector3:New( a.x / b.x, a.y / b.y, a.z / b.z )
end

function Vector3.__tostring( v )
    return "{ x=" .. v.x .. ", y=" .. v.y .. ", z=" .. v.z .. " }"
end

function Vector3:SqrLength()
    return self.x * self.x + self.y * self.y + self.z * self.z
end

function Vector3:Length()
    return math.sqrt( self:SqrLength() )
end

-- Normalizes the vector in place; a zero vector stays as it is.
function Vector3:Normalize()
    local length = self:Length()
    if length > 0 then
        self.x, self.y, self.z = self.x / length, self.y / length, self.z / length
    end
end

function Vector3:Normalized()
    local v = Vector3:New( self.x, self.y, self.z )
    v:Normalize()
    return v
end

function Vector3.Distance( a, b )
    return ( a - b ):Length()
end

function Vector3.Dot( a, b )
    return a.x * b.x + a.y * b.y + a.z * b.z
end

function Vector3.Cross( a, b )
    return Vector3:New( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x )
end

-- The angle between two vectors, in degrees.
function Vector3.Angle( a, b )
    local cos = Vector3.Dot( a, b ) / ( a:Length() * b:Length() )
    return math.deg( math.acos( math.clamp( cos, -1, 1 ) ) )
end

-- The vector rotated by a quaternion.
function Vector3.Transform( v, q )
    local axis = Vector3:New( q.x, q.y, q.z )
    local t = Vector3.Cross( axis, v ) * 2
    return v + t * q.w + Vector3.Cross( axis, t )
end

function Vector3.Lerp( a, b, factor )
    return a + ( b - a ) * factor
end

-- Turns from a towards b on the shortest arc while the length goes linearly from a's to b's.
function Vector3.Slerp( a, b, factor )
    local lengthA, lengthB = a:Length(), b:Length()
    local angle = math.rad( Vector3.Angle( a, b ) )
    if angle < 1e-5 then
        return Vector3.Lerp( a, b, factor )
    end
    local direction = ( a * ( math.sin( ( 1 - factor ) * angle ) / lengthA ) + b * ( math.sin( factor * angle ) / lengthB ) ) / math.sin( angle )
    return direction * ( lengthA + ( lengthB - lengthA ) * factor )
end
