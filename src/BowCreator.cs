/*
 * Builds a thin extruded mesh from a silhouette picture and returns it on a hidden first-person
 * object. Build scans every fifth pixel row for where opacity begins and ends. It turns each such
 * row into eight vertices on two parallel planes, then stitches neighbouring rows into front, back
 * and two side faces. Without the picture it returns the bare object with no mesh.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;

namespace RecurveBow
{
    internal class BowCreator : MonoBehaviour
    {
        public static GameObject Build()
        {
            GameObject gameObject = new GameObject();
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            gameObject.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
            gameObject.transform.position = new Vector3(0f, 1000f, 0f);
            string imageFilePath = Path.Combine(BepInEx.Paths.ConfigPath, "../Assets/RecurveBow/recurvebow1.png");
            if (!File.Exists(imageFilePath))
            {
                UnityEngine.Debug.Log("RecurveBow - cant find bow image");
                return gameObject;
            }
            byte[] imageBytes = File.ReadAllBytes(imageFilePath);
            // LoadImage resizes the texture to the image's real size. The hard-coded 237 and 693
            // below are used only as loop bounds and scale divisors, so a picture of another size
            // is sampled and scaled as though it had these dimensions.
            Texture2D texture = new Texture2D(237, 693, TextureFormat.ARGB32, false);
            ImageConversion.LoadImage(texture, imageBytes);
            float textureScaleX = 237f;
            float textureScaleY = 693f;
            var rowstart = new Dictionary<int, int>();
            var rowend = new Dictionary<int, int>();
            // Steps of 5 give rows 0, 5, ..., 690, so at most 139 rows. firstPixel tracks whether
            // the scan is inside an opaque span. When a row holds several spans, later ones
            // overwrite earlier ones, so the row keeps the last start and the last end seen. A
            // span that runs to the right edge records no end.
            for (int y = 0; y < textureScaleY; y += 5)
            {
                bool firstPixel = false;
                for (int x = 0; x < textureScaleX; x++)
                {
                    if (firstPixel && x == 0)
                    {
                        firstPixel = false;
                    }
                    if (!firstPixel && texture.GetPixel(x, y).a != 0f)
                    {
                        rowstart[y] = x;
                        firstPixel = true;
                    }
                    if (firstPixel && texture.GetPixel(x, y).a == 0f)
                    {
                        rowend[y] = x - 1;
                        firstPixel = false;
                    }
                }
            }
            UnityEngine.Debug.Log($"RecurveBow - rowstart {rowstart.Count} rowend {rowend.Count}");
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            float posx = 0.02f;
            // Rows with an end but no start are logged and skipped. Each kept row adds eight
            // vertices: indices 0-1 are the front at minx, 2-3 the front at maxx, 4-5 the back at
            // minx and 6-7 the back at maxx. Each pair is duplicated so every face gets its own
            // vertex, and RecalculateNormals then gives hard edges instead of averaging across
            // corners.
            foreach (var row in rowend)
            {
                if (!rowstart.ContainsKey(row.Key))
                {
                    UnityEngine.Debug.Log($"RecurveBow - rivi {row.Key} ei loydy");
                }
                else
                {
                    // Maps pixels to a roughly unit-tall shape centred on the origin. For row 345,
                    // posy = 345/693 - 0.5 ≈ -0.002, and a start at x=100 gives minx = 100/237 -
                    // 0.48 ≈ -0.058. Image width runs along local z, and the mesh is 0.04 thick
                    // along x, from 0.02 to -0.02.
                    float posy = row.Key / textureScaleY - 0.5f;
                    float minx = rowstart[row.Key] / textureScaleX - 0.48f;
                    float maxx = rowend[row.Key] / textureScaleX - 0.48f;
                    vertices.Add(new Vector3(posx, posy, minx));
                    // UVs reuse these centred coordinates instead of 0..1 texture coordinates. The
                    // material below gets a black texture, so they never show the picture.
                    uvs.Add(new Vector2(minx, posy));
                    vertices.Add(new Vector3(posx, posy, minx));
                    uvs.Add(new Vector2(minx, posy));
                    vertices.Add(new Vector3(posx, posy, maxx));
                    uvs.Add(new Vector2(maxx, posy));
                    vertices.Add(new Vector3(posx, posy, maxx));
                    uvs.Add(new Vector2(maxx, posy));
                    vertices.Add(new Vector3(posx - 0.04f, posy, minx));
                    uvs.Add(new Vector2(minx, posy));
                    vertices.Add(new Vector3(posx - 0.04f, posy, minx));
                    uvs.Add(new Vector2(minx, posy));
                    vertices.Add(new Vector3(posx - 0.04f, posy, maxx));
                    uvs.Add(new Vector2(maxx, posy));
                    vertices.Add(new Vector3(posx - 0.04f, posy, maxx));
                    uvs.Add(new Vector2(maxx, posy));
                }
            }
            List<int> triangles = new List<int>();
            // Joins row block rti with the next block rti+8 using four quads: the front (0,2), the
            // side at maxx (3,6), the back (7,4) and the side at minx (5,1). The bound stops one
            // block early so rti+15 stays in range. Zero or one kept row yields no triangles.
            for (int rti = 0; rti < vertices.Count - 8; rti += 8)
            {
                triangles.Add(rti);
                triangles.Add(rti + 8);
                triangles.Add(rti + 2);
                triangles.Add(rti + 8);
                triangles.Add(rti + 10);
                triangles.Add(rti + 2);

                triangles.Add(rti + 3);
                triangles.Add(rti + 11);
                triangles.Add(rti + 6);
                triangles.Add(rti + 11);
                triangles.Add(rti + 14);
                triangles.Add(rti + 6);

                triangles.Add(rti + 7);
                triangles.Add(rti + 15);
                triangles.Add(rti + 4);
                triangles.Add(rti + 15);
                triangles.Add(rti + 12);
                triangles.Add(rti + 4);

                triangles.Add(rti + 5);
                triangles.Add(rti + 13);
                triangles.Add(rti + 1);
                triangles.Add(rti + 13);
                triangles.Add(rti + 9);
                triangles.Add(rti + 1);
            }
            UnityEngine.Debug.Log($"RecurveBow - vertices {vertices.Count} triangles {triangles.Count}");
            MeshFilter mf = gameObject.AddComponent<MeshFilter>();
            MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();
            // Vertices are set before triangles, because Unity rejects triangle indices beyond the
            // current vertex array.
            mf.mesh.vertices = vertices.ToArray();
            mf.mesh.triangles = triangles.ToArray();
            mf.mesh.uv = uvs.ToArray();
            mf.mesh.RecalculateNormals();
            mf.mesh.RecalculateBounds();
            mf.mesh.RecalculateTangents();
            UnityEngine.Debug.Log($"RecurveBow - mesh vertices {mf.mesh.vertices.Length} triangles {mf.mesh.triangles.Length} uv {mf.mesh.uv.Length}");
            // The material is created with one game shader and then switched to the gear shader.
            // _MainTex is set to Unity's built-in black texture.
            mr.sharedMaterial = new Material(Shader.Find("GTFO/Standard"));
            mr.sharedMaterial.shader = Shader.Find("Cell/Player/CustomGearShader");
            mr.sharedMaterial.SetTexture("_MainTex", Texture2D.blackTexture);
            gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
            gameObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            return gameObject;
        }
    }
}
