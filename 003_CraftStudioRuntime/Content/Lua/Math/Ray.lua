-- A ray is a table { position, direction } whose metatable is Ray, so rays reach the
-- Ray functions, including those registered from C#.

Ray = {}
Ray.__index = Ray

-- Called with a nil self from C#.
function Ray:New( position, direction )
    return setmetatable( { position = position, direction = direction }, Ray )
end

-- The distance along the ray to the plane, in direction lengths, or nil when the ray is
-- parallel to the plane or points away from it.
function Ray:IntersectsPlane( plane )
    local denominator = Vector3.Dot( plane.normal, self.direction )
    if math.abs( denominator ) < 1e-5 then
        return nil
    end

    local distance = -( Vector3.Dot( plane.normal, self.position ) + plane.distance ) / denominator
    if distance < 0 then
        return nil
    end
    return distance
end
