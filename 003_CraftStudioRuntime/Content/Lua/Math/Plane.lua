-- A plane is a table { normal, distance } whose metatable is Plane: the points p where
-- Vector3.Dot( normal, p ) + distance is 0.

Plane = {}
Plane.__index = Plane

-- Called with a nil self from C#.
function Plane:New( normal, distance )
    return setmetatable( { normal = normal, distance = distance }, Plane )
end
