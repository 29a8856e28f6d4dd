/*
 * Builds one mesh covering a set of board tiles, working on a grid of half-tile quadrants. Setup
 * scans the tiles' bounding box grown by one tile on each side and picks a sprite cell for each
 * quadrant. Inside a tile the cell comes from edgeMap; outside, it comes from cornerMap according
 * to which neighbour tiles exist. GenerateQuad then appends two textured triangles for that cell.
 * The new mesh replaces any previous one on the MeshFilter, and OnDestroy releases it.
 */
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using UnityEngine;

public class Border : MonoBehaviour
{
    /// <summary>
    /// Destroys the generated mesh but only detaches the material, which Setup received from its
    /// caller rather than creating.
    /// </summary>
    private void OnDestroy()
    {
        MeshFilter meshFilter = this.GetComponent<MeshFilter>();
        MeshRenderer meshRenderer = this.GetComponent<MeshRenderer>();
 
        if (meshFilter) {
            Destroy(meshFilter.sharedMesh);
            meshFilter.sharedMesh = null;
        }
 
        if (meshRenderer) {
            meshRenderer.sharedMaterial = null;
        }
    }

    public void Setup(Material newMaterial, HashSet<Vector2Int> tilePositions)
    {
        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();
 
        if (tilePositions.Count > 0) {
            int minX = tilePositions.Select(pos => pos.x).Min();
            int maxX = tilePositions.Select(pos => pos.x).Max();
 
            int minY = tilePositions.Select(pos => pos.y).Min();
            int maxY = tilePositions.Select(pos => pos.y).Max();
 
            Vector2Int[] cornerMap = new [] {
                new Vector2Int(4, 2), new Vector2Int(1, 3), new Vector2Int(3, 3), new Vector2Int(3, 4),
                new Vector2Int(4, 2), new Vector2Int(1, 1), new Vector2Int(3, 1), new Vector2Int(4, 1),
                new Vector2Int(0, 2), new Vector2Int(1, 3), new Vector2Int(2, 3), new Vector2Int(0, 3),
                new Vector2Int(0, 2), new Vector2Int(1, 1), new Vector2Int(2, 1), new Vector2Int(2, 0),
            };
 
            Vector2Int[] edgeMap = new [] {
                new Vector2Int(2, 0), new Vector2Int(0, 0), new Vector2Int(3, 0), new Vector2Int(1, 0),
                new Vector2Int(4, 0), new Vector2Int(4, 0), new Vector2Int(4, 0), new Vector2Int(4, 0),
            };
 
            // Walks half-tile cells with posX = x / 2 - 1, so the scan covers tiles minX - 2 to
            // maxX + 1, a ring of empty tiles around the set; minX = 1 starts at x = 0, posX = -1.
            for (int x = (minX - 1) * 2; x <= (maxX + 2) * 2; x++) {
                for (int y = (minY - 1) * 2; y <= (maxY + 2) * 2; y++) {
                    int posX = x / 2 - 1;
                    int posY = y / 2 - 1;

                    // modX and modY point to the neighbour tile on this half's side: odd x looks
                    // at posX + 1, even x at posX - 1.
                    int modX = x % 2 == 1 ? 1 : -1;
                    int modY = y % 2 == 1 ? 1 : -1;
 
                    // Packs the two half bits into 0 to 3: x = 5, y = 4 gives (1 << 1) + 0 = 2.
                    int quadrantID = (x % 2 << 1) + (y % 2);
 
                    // Quadrants inside a tile use edgeMap; (posX + posY) % 2 picks one of its two
                    // rows of four, alternating between neighbouring tiles like a checkerboard.
                    if (tilePositions.Contains(new Vector2Int(posX, posY))) {
                        GenerateQuad(
                            vertices,
                            uvs,
                            triangles,
                            edgeMap[(posX + posY) % 2 * 4 + quadrantID],
                            new Vector2Int(x, y),
                            false);
                    } else {
                        int condX = tilePositions.Contains(new Vector2Int(posX + modX, posY)) ? 1 : 0;
                        int condY = tilePositions.Contains(new Vector2Int(posX, posY + modY)) ? 1 : 0;
                        int condDiag = tilePositions.Contains(new Vector2Int(posX + modX, posY + modY)) ? 1 : 0;
 
                        // Side neighbours give conditionID 1, 2 or 3; only when neither side tile
                        // exists can a diagonal tile give 4, and a quadrant touching no tile gets
                        // no quad.
                        int conditionID = condX | (condY << 1);
                        if (conditionID == 0) {
                            conditionID = condDiag << 2;
                        }
 
                        if (conditionID == 0) {
                            continue;
                        }
 
                        // Index 0 to 15: with quadrantID 2 and only the x-side tile present, 2 * 4
                        // + 1 - 1 = 8.
                        var filterable = cornerMap[quadrantID * 4 + conditionID - 1];
                        GenerateQuad(
                            vertices,
                            uvs,
                            triangles,
                            filterable,
                            new Vector2Int(x, y),
                            true);
                    }
                }
            }
        }
 
        Mesh newMesh = null;
        // With no tiles there are no vertices, so newMesh stays null and the filter's mesh is
        // cleared below.
        if (vertices.Count != 0) {
            newMesh = new Mesh {
                vertices = vertices.ToArray(),
                uv = uvs.ToArray(),
                triangles = triangles.ToArray()
            };
 
            newMesh.RecalculateNormals();
 
            newMesh.name = "Border";
 
            newMesh.Optimize();
        }
 
        MeshFilter filter = this.GetComponent<MeshFilter>();
        if (filter == null) {
            filter = this.gameObject.AddComponent<MeshFilter>();
        }
 
        // Destroying the old generated mesh keeps repeated Setup calls from leaking meshes.
        if (filter.sharedMesh != null) {
            Destroy(filter.sharedMesh);
        }
 
        filter.sharedMesh = newMesh;
 
        MeshRenderer renderer = this.GetComponent<MeshRenderer>();
        if (renderer == null) {
            renderer = this.gameObject.AddComponent<MeshRenderer>();
        }
 
        if (newMaterial != null) {
            renderer.sharedMaterial = newMaterial;
        }
    }
 
    private void GenerateQuad(List<Vector3> vertices, List<Vector2> uvs, List<int> triangles,
        Vector2Int sprite, Vector2Int quadrantPosition, bool invertY)
    {
        // base position in the board (left top corner position of quadrant)

        var origin = new Vector2(quadrantPosition.x * 0.5f, quadrantPosition.y * 0.5f);
 
        var spriteQuad = new Vector2[] {
            new Vector2(0, 1),
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(1, 1),
        };
 
        Vector2 textureSize = new Vector2(256, 256);
        float spriteSize = 40;
 
        // Six unshared vertices per quad in triangle order, so triangle indices just count up from
        // the current vertex count.
        int[] indices = new[] { 0, 1, 2, 2, 3, 0 };
        foreach (int idx in indices) {
            triangles.Add(vertices.Count);
            Vector2 quadVertex = spriteQuad[idx];
            vertices.Add(new Vector2(
                origin.x + quadVertex.x * Match3.Defines.HalfTileWidth,
                origin.y + quadVertex.y * Match3.Defines.HalfTileHeight));
 
            // UVs address 40-pixel cells of a 256-pixel texture: sprite (4, 2) at corner (1, 1)
            // gives u = 5 * 40 / 256 = 0.78125 and v = 0.46875, or 0.53125 with invertY.
            var uv = new Vector2((sprite.x + quadVertex.x) * spriteSize, (sprite.y + quadVertex.y) * spriteSize);
            uv.x /= textureSize.x;
            if (invertY) {
                uv.y = 1.0f - (uv.y / textureSize.y);
            } else {
                uv.y = uv.y / textureSize.y;
            }
            uvs.Add(uv);
        }
    }
}
