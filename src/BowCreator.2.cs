/*
 * Builds a thin, solid bow mesh from an image at runtime and returns it on a hidden object in the
 * first-person item layer. It scans every fifth pixel row for its opaque span and turns each span
 * into eight vertices at two depths. Each pair of neighbouring rows is then joined by four quads,
 * and the mesh gets the gear shader.
 */
using GTFO.API;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace RecurveBow;

class BowCreator : MonoBehaviour
{
    public static GameObject Build()
    {

        GameObject item = new GameObject();
        item.hideFlags = HideFlags.HideAndDontSave;
        item.layer = LayerManager.LAYER_FIRST_PERSON_ITEM;
        item.transform.position = new Vector3(0, 1000, 0);

        string bowpath = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "../Assets/RecurveBow/recurvebow1.png");
        if (!System.IO.File.Exists(bowpath))
        {
            Debug.Log("RecurveBow - cant find bow image");
            // The object is still returned, but it has no mesh or renderer.
            return item;
        }
        var data = System.IO.File.ReadAllBytes(bowpath);

        // LoadImage takes its size from the file, but the scan below hard-codes 237 by 693, so the
        // image must have that size.
        Texture2D img = new Texture2D(237, 693, TextureFormat.ARGB32, false);
        ImageConversion.LoadImage(img, data);

        Dictionary<int, int> rowstart = new Dictionary<int, int>();
        Dictionary<int, int> rowend = new Dictionary<int, int>();

        List<Vector3> vert = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();

        //create a mesh from texture that defines forward depth
        bool rowstarted = false;
        // For each sampled row, the start is the first opaque column and the end is the column
        // before the next transparent one. A later span in the same row overwrites both values. A
        // span that reaches column 236 records a start but no end.
        for (int row = 0; row < 693; row += 5)
        {
            for (int col = 0; col < 237; col++)
            {
                if (rowstarted && col == 0)
                {
                    rowstarted = false;
                }

                if (!rowstarted && img.GetPixel(col, row).a != 0)
                {
                    rowstart[row] = col;
                    rowstarted = true;
                }
                if (rowstarted && img.GetPixel(col, row).a == 0)
                {
                    rowend[row] = col - 1;
                    rowstarted = false;
                }
            }
        }
        Debug.Log($"RecurveBow - rowstart {rowstart.Count} rowend {rowend.Count}");

        // Front vertices sit at x = 0.02 and back ones at 0.02 - 0.04 = -0.02, so the image is
        // laid out in y and z and the bow is 0.04 thick along x.
        float xoffset = 0.02f;

        // Triangle order relies on rowend enumerating in scan order. Rows with no end are never
        // visited, and a skipped row is bridged by the quads of its neighbours.
        foreach (var row in rowend)
        {
            if (!rowstart.ContainsKey(row.Key))
            {
                Debug.Log($"RecurveBow - rivi {row.Key} ei loydy");
                continue;
            }

            // The offsets centre the bow and double as UVs. For example, row 345 gives 345/693 -
            // 0.5 ≈ -0.002, and column 120 gives 120/237 - 0.48 ≈ 0.026.
            float uvrow = row.Key / (float)693 - 0.5f;

            float ustart = rowstart[row.Key] / (float)237 - 0.48f;
            float uend = rowend[row.Key] / (float)237 - 0.48f;



            // 2 2 3 1
            // 1 3 2 0

            //1
            vert.Add(new Vector3(xoffset, uvrow, ustart));
            uv.Add(new Vector2(ustart, uvrow));
            //2
            vert.Add(new Vector3(xoffset, uvrow, ustart));
            uv.Add(new Vector2(ustart, uvrow));
            //3
            vert.Add(new Vector3(xoffset, uvrow, uend));
            uv.Add(new Vector2(uend, uvrow));
            //4
            vert.Add(new Vector3(xoffset, uvrow, uend));
            uv.Add(new Vector2(uend, uvrow));

            //6 6 7 5
            //5 7 6 4
            //5
            vert.Add(new Vector3(xoffset - 0.04f, uvrow, ustart));
            uv.Add(new Vector2(ustart, uvrow));
            vert.Add(new Vector3(xoffset - 0.04f, uvrow, ustart));
            uv.Add(new Vector2(ustart, uvrow));
            //7
            vert.Add(new Vector3(xoffset - 0.04f, uvrow, uend));
            uv.Add(new Vector2(uend, uvrow));
            vert.Add(new Vector3(xoffset - 0.04f, uvrow, uend));
            uv.Add(new Vector2(uend, uvrow));

        }

        // Per row, vertices 0-1 are the front start, 2-3 the front end, 4-5 the back start and 6-7
        // the back end. Each face uses its own copy of a corner, so RecalculateNormals does not
        // smooth across edges. Fewer than two rows yields no triangles.
        List<int> triangles = new List<int>();
        for (int cnt = 0; cnt < vert.Count - 8; cnt += 8)
        {
            triangles.Add(cnt);//top
            triangles.Add(cnt + 8);
            triangles.Add(cnt + 2);
            triangles.Add(cnt + 8);
            triangles.Add(cnt + 10);
            triangles.Add(cnt + 2);

            //outer
            triangles.Add(cnt + 3);//1
            triangles.Add(cnt + 11);
            triangles.Add(cnt + 6);
            triangles.Add(cnt + 11);
            triangles.Add(cnt + 14);
            triangles.Add(cnt + 6);

            //bottom
            triangles.Add(cnt + 7);//4
            triangles.Add(cnt + 15);
            triangles.Add(cnt + 4);
            triangles.Add(cnt + 15);
            triangles.Add(cnt + 12);
            triangles.Add(cnt + 4);

            //inner
            triangles.Add(cnt + 5);//3
            triangles.Add(cnt + 13);
            triangles.Add(cnt + 1);
            triangles.Add(cnt + 13);
            triangles.Add(cnt + 9);
            triangles.Add(cnt + 1);

        }

        Debug.Log($"RecurveBow - vertices {vert.Count} triangles {triangles.Count}");

        var meshFilt = item.AddComponent<MeshFilter>();
        MeshRenderer meshRend = item.AddComponent<MeshRenderer>();

        meshFilt.mesh.vertices = vert.ToArray();
        meshFilt.mesh.triangles = triangles.ToArray();
        meshFilt.mesh.uv = uv.ToArray();
        // Normals are averaged from the triangles, so they must be computed after the triangles
        // are assigned.
        meshFilt.mesh.RecalculateNormals();
        meshFilt.mesh.RecalculateBounds();
        meshFilt.mesh.RecalculateTangents();
        Debug.Log($"RecurveBow - mesh vertices {meshFilt.mesh.vertices.Length} triangles {meshFilt.mesh.triangles.Length} uv {meshFilt.mesh.uv.Length}");




        meshRend.sharedMaterial = new Material(Shader.Find("GTFO/Standard"));
        meshRend.sharedMaterial.shader = Shader.Find("Cell/Player/CustomGearShader");
        meshRend.sharedMaterial.SetTexture("_MainTex", Texture2D.blackTexture);



        item.transform.localScale = new Vector3(1, 1, 1);
        item.transform.localEulerAngles = new Vector3(0, 0, 0);

        return item;
    }
}
