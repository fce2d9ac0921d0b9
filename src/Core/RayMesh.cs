using System.Numerics;

namespace AskaPhotoMod.Core;

/// <summary>
/// Where rays meet triangles, as data: no Unity, no IL2CPP, nothing the caller has to configure, so this is
/// unit-testable on plain procedural meshes.
/// </summary>
public static class RayMesh
{
    /// <summary>Catches the ray being parallel to the triangle's plane as well as the obviously degenerate ones.</summary>
    private const float Epsilon = 1e-7f;

    /// <summary>
    /// The distance to where the ray first enters the triangle, or null where it misses. Moller-Trumbore, two-
    /// sided: it does not care which way the triangle faces, and a bumpy terrain has triangles going every way.
    /// </summary>
    public static float? Hit(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 edge1 = b - a, edge2 = c - a;
        Vector3 p = Vector3.Cross(direction, edge2);
        float determinant = Vector3.Dot(edge1, p);
        if (MathF.Abs(determinant) < Epsilon) return null;

        float inverse = 1f / determinant;
        Vector3 offset = origin - a;
        float u = Vector3.Dot(offset, p) * inverse;
        // A u outside 0 to 1 puts the hit outside the triangle.
        if (u < 0f || u > 1f) return null;

        Vector3 q = Vector3.Cross(offset, edge1);
        float v = Vector3.Dot(direction, q) * inverse;
        if (v < 0f || u + v > 1f) return null;

        float distance = Vector3.Dot(edge2, q) * inverse;
        // Hits behind the origin or at it are rejected, so a ray cast from a surface does not hit
        // that surface at distance zero.
        return distance > Epsilon ? distance : null;
    }

    /// <summary>The nearest of the hits against a whole mesh, or null where the ray clears it.</summary>
    public static float? Nearest(Vector3 origin, Vector3 direction,
        IReadOnlyList<Vector3> vertices, IReadOnlyList<int> triangles)
    {
        float? best = null;
        // A trailing index count that is not a multiple of three is ignored. An empty list returns
        // null.
        for (int i = 0; i + 2 < triangles.Count; i += 3)
        {
            float? distance = Hit(origin, direction, vertices[ triangles[ i ] ],
                vertices[ triangles[ i + 1 ] ], vertices[ triangles[ i + 2 ] ]);
            // When distance is null the lifted comparison is false, so a miss never replaces best.
            if (distance < best.GetValueOrDefault(float.PositiveInfinity) && distance is float d) best = d;
        }

        return best;
    }
}
