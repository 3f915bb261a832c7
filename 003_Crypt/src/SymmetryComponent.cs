/*
 * On Awake, each skinned mesh and mesh filter under this object whose mesh name contains a marker
 * such as "-symx" is rebuilt in place as itself plus a mirrored copy. The mirrored half follows
 * the original vertices: positions, normals and tangents are negated on the chosen axis, and UVs,
 * colors and weights are copied. For x-mirrored skinned meshes, bone indices are remapped from
 * "l_" bones to their "r_" partners. Triangles are appended in reverse order so the copy keeps
 * front-facing winding, and vertices within 0.001 of the mirror plane are reused so the seam stays
 * joined. The marker is then removed from the mesh name, and skinned bounds are widened to cover
 * both halves.
 */
using UnityEngine;

// 名前に指定文字列を含むメッシュを対称化する
    public class SymmetryComponent : MonoBehaviour
    {
        public static string SYMMETRY_MESH_STRING = "-sym";
        public static string SYMMETRY_MESH_STRING_X = "-symx";
        public static string SYMMETRY_MESH_STRING_Y = "-symy";
        public static string SYMMETRY_MESH_STRING_Z = "-symz";
        /// <summary>
        /// The order matters: specific markers come before plain "-sym". For "hand-symx", "-symx"
        /// matches first and the name becomes "hand", so "-sym" no longer matches; checked first,
        /// "-sym" would strip to "handx".
        /// </summary>
        public static string[] SYMMETRY_MESH_STRING_LIST = new string[] { SYMMETRY_MESH_STRING_Z, SYMMETRY_MESH_STRING_Y, SYMMETRY_MESH_STRING_X, SYMMETRY_MESH_STRING };

        /// <summary>
        /// 左右対称を作る
        /// </summary>
        void __ConvertSymmetry(UnityEngine.Component _obj, bool _is_skin)
        {
            for (int i = 0; i < SYMMETRY_MESH_STRING_LIST.Length; i++)
            {
                // The mesh is re-read on each pass, so a later marker sees the already doubled and
                // renamed mesh. A name carrying two markers is mirrored twice.
                Mesh mesh = _is_skin ? (_obj as SkinnedMeshRenderer).sharedMesh : (_obj as MeshFilter).sharedMesh;
                // Unreadable meshes cannot have their arrays read or written, so they are skipped
                // with a warning.
                if (mesh == null || mesh.isReadable == false)
                {
                    Log.PrintChara("ERROR: Symmetry Mesh is not Readable. Require Readable setting. => " + (mesh != null ? mesh.name : "null"), Log.Level.Warning);
                    continue;
                }

                // 反転する方向を判定
                bool symx = (SYMMETRY_MESH_STRING_LIST[i] == SYMMETRY_MESH_STRING_X || SYMMETRY_MESH_STRING_LIST[i] == SYMMETRY_MESH_STRING);
                bool symy = (SYMMETRY_MESH_STRING_LIST[i] == SYMMETRY_MESH_STRING_Y);
                bool symz = (SYMMETRY_MESH_STRING_LIST[i] == SYMMETRY_MESH_STRING_Z);

                // 指定のメッシュかどうかを判定
                if ( mesh.name.IndexOf(SYMMETRY_MESH_STRING_LIST[i])<0)
                {
                    continue;
                }

                //===============================================
                // 作成処理

                Matrix4x4[] newMatrix = null;
                Vector3[] newVertices = null;
                Vector3[] newNormals = null;
                Vector2[] newUv0 = null;
                Vector2[] newUv1 = null;
                Vector2[] newUv2 = null;
                Vector4[] newTangents = null;
                BoneWeight[] newBoneWeight = null;
                Color[] newColors = null;
                Color32[] newColors32 = null;

                int[] newTris = null;
                int[] vertexList = null;

                // データ取得
                if(mesh.bindposes != null && 0 < mesh.bindposes.Length)
                {
                    newMatrix = new Matrix4x4[mesh.bindposes.Length];
                }
                if(mesh.vertices != null && 0 < mesh.vertices.Length)
                {
                    // Every per-vertex array is twice the vertex count: indices 0..count-1 keep
                    // the original, and count..2*count-1 hold the mirror.
                    newVertices = new Vector3[mesh.vertexCount * 2];
                }
                if(mesh.normals != null && 0 <  mesh.normals.Length )
                {
                    newNormals = new Vector3[mesh.vertexCount * 2];
                }
                if(mesh.uv != null && 0 < mesh.uv.Length  )
                {
                    newUv0 = new Vector2[mesh.vertexCount * 2];
                }
                if(mesh.uv1 != null && 0 < mesh.uv1.Length )
                {
                    newUv1 = new Vector2[mesh.vertexCount * 2];
                }
                if(mesh.uv2 != null && 0 < mesh.uv2.Length )
                {
                    newUv2 = new Vector2[mesh.vertexCount * 2];
                }
                if(mesh.tangents != null && 0 < mesh.tangents.Length )
                {
                    newTangents = new Vector4[mesh.vertexCount * 2];
                }
                if(mesh.boneWeights != null && 0 < mesh.boneWeights.Length )
                {
                    newBoneWeight = new BoneWeight[mesh.vertexCount * 2];
                }
                if(mesh.colors != null && 0 < mesh.colors.Length  )
                {
                    newColors = new Color[mesh.vertexCount * 2];
                }
                if(mesh.colors32 != null && 0 < mesh.colors32.Length  )
                {
                    newColors32 = new Color32[mesh.vertexCount * 2];
                }
                if (mesh.triangles != null && 0 < mesh.triangles.Length )
                {
                    // Also doubled: the original triangles, then the mirrored ones.
                    newTris = new int[mesh.triangles.Length * 2];
                }
                if (0 < mesh.vertexCount)
                {
                    vertexList = new int[mesh.vertexCount * 2];
                }
                // A mesh without triangles or vertices has nothing to mirror.
                if (newTris == null || newVertices == null)
                {
                    continue;
                }

                // ボーン逆反転リストを作成
                int[] boneIndexMap = null;
                // Bone remapping is done only for x mirroring of skinned meshes; other axes keep
                // the original bone indices.
                if ( symx == true && _is_skin == true)
                {
                    SkinnedMeshRenderer skin = _obj as SkinnedMeshRenderer;
                    if ( newMatrix != null)
                    {
                        // Each bone position in skin.bones maps to the bone that the mirrored half
                        // should use.
                        boneIndexMap = new int[mesh.bindposes.Length];
                        Transform[] bones = skin.bones;

                        int idx = 0;
                        foreach (Transform bn in bones)
                        {
                            int foundIndex = -1;
                            // 名前がLで始まっている場合は、Rで検出
                            if (bn.name.IndexOf("l_") == 0)
                            {
                                System.Text.StringBuilder sb = new System.Text.StringBuilder(bn.name);
                                // Limiting Replace to the first two characters changes only the
                                // prefix, never a later "l_" inside the name.
                                sb.Replace("l_", "r_", 0, 2);
                                string compare_name = sb.ToString();
                                int find_cnt = 0;
                                foreach (Transform find in bones)
                                {
                                    if (find.name == compare_name)
                                    {
                                        foundIndex = find_cnt;
                                        break;
                                    }
                                    find_cnt++;
                                }
                            }

                            if (foundIndex < 0)
                            {
                                boneIndexMap[idx] = idx;
                            }
                            else
                            {
                                boneIndexMap[idx] = foundIndex;
                            }
                            idx++;
                        }
                    }
                }

                if (newMatrix != null)
                {
                    // Bind poses are copied unchanged; the mirrored vertices use the same poses,
                    // reached through remapped bone indices.
                    mesh.bindposes.CopyTo(newMatrix, 0);
                }

                int count = mesh.vertexCount;

                Vector3[] oriVecs = mesh.vertices;
                Vector3[] oriNors = mesh.normals;
                Vector4[] oriTans = mesh.tangents;
                Vector2[] oriUVs = mesh.uv;
                Vector2[] oriUV1 = mesh.uv1;
                Vector2[] oriUV2 = mesh.uv2;
                BoneWeight[] oriWeight = mesh.boneWeights;
                Color[] oriColors = mesh.colors;
                Color32[] oriColors32 = mesh.colors32;

                // データ準備
                if (newVertices != null)
                {
                    // The first half of each new array is an exact copy of the original data.
                    System.Array.Copy(oriVecs, 0, newVertices, 0, count);
                }
                if (newNormals != null )
                {
                    System.Array.Copy(oriNors, 0, newNormals, 0, count);
                }
                if (newTangents != null )
                {
                    System.Array.Copy(oriTans, 0, newTangents, 0, count);
                }
                if (newUv0 != null)
                {
                    System.Array.Copy(oriUVs, 0, newUv0, 0, count);
                }
                if (newUv1 != null)
                {
                    System.Array.Copy(oriUV1, 0, newUv1, 0, count);
                }
                if (newUv2 != null)
                {
                    System.Array.Copy(oriUV2, 0, newUv2, 0, count);
                }
                if (newBoneWeight != null)
                {
                    System.Array.Copy(oriWeight, 0, newBoneWeight, 0, count);
                }
                if (newColors != null)
                {
                    System.Array.Copy(oriColors, 0, newColors, 0, count);
                }
                if (newColors32 != null)
                {
                    System.Array.Copy(oriColors32, 0, newColors32, 0, count);
                }

                // 頂点と法線を反転させてセット
                // 中心情報を求める
                if (newVertices != null)
                {
                    for (int n = 0; n < count; n++)
                    {
                        // Mirrored vertex n is stored at n + count; vec keeps only its coordinate
                        // on the flipped axis.
                        newVertices[n + count] = oriVecs[n];

                        Vector3 vec = new Vector3();
                        if (symx == true)
                        {
                            newVertices[n + count].x = -newVertices[n + count].x;
                            vec.x = newVertices[n + count].x;
                        }
                        if (symy == true)
                        {
                            newVertices[n + count].y = -newVertices[n + count].y;
                            vec.y = newVertices[n + count].y;
                        }
                        if (symz == true)
                        {
                            newVertices[n + count].z = -newVertices[n + count].z;
                            vec.z = newVertices[n + count].z;
                        }

                        // A mirrored coordinate within ±0.001 marks a vertex on the mirror plane.
                        // For x = 0.0004, vertexList[n] = n, so mirrored triangles reuse the
                        // original vertex and the seam stays welded. For x = 0.5, the entry is n +
                        // count.
                        if (-0.001 < (vec.x + vec.y + vec.z) && (vec.x + vec.y + vec.z) < 0.001)
                        {
                            vertexList[n] = n;
                        }
                        else
                        {
                            vertexList[n] = n + count;
                        }
                    }
                }

                if (newNormals != null)
                {
                    for (int n = 0; n < count; n++)
                    {
                        newNormals[n + count] = oriNors[n];
                        if (symx == true)
                        {
                            newNormals[n + count].x = -newNormals[n + count].x;
                        }
                        if (symy == true)
                        {
                            newNormals[n + count].y = -newNormals[n + count].y;
                        }
                        if (symz == true)
                        {
                            newNormals[n + count].z = -newNormals[n + count].z;
                        }
                    }
                }

                if (newTangents != null )
                {
                    for (int n = 0; n < count; n++)
                    {
                        newTangents[n + count] = oriTans[n];
                        if (symx == true)
                        {
                            newTangents[n + count].x = -newTangents[n + count].x;
                            // Negating w along with the axis flips the binormal sign, because a
                            // mirror reverses the handedness of the tangent frame.
                            newTangents[n + count].w = -newTangents[n + count].w;
                        }
                        if (symy == true)
                        {
                            newTangents[n + count].y = -newTangents[n + count].y;
                            newTangents[n + count].w = -newTangents[n + count].w;
                        }
                        if (symz == true)
                        {
                            newTangents[n + count].z = -newTangents[n + count].z;
                            newTangents[n + count].w = -newTangents[n + count].w;
                        }

                    }
                }

                if (newUv0 != null)
                {
                    // The mirrored half gets identical UVs and colors, so both halves sample the
                    // same texture area.
                    System.Array.Copy(oriUVs, 0, newUv0, count, count);
                }
                if (newUv1 != null)
                {
                    System.Array.Copy(oriUV1, 0, newUv1, count, count);
                }
                if (newUv2 != null)
                {
                    System.Array.Copy(oriUV2, 0, newUv2, count, count);
                }
                if (newColors != null)
                {
                    System.Array.Copy(oriColors, 0, newColors, count, count);
                }
                if (newColors32 != null)
                {
                    System.Array.Copy(oriColors32, 0, newColors32, count, count);
                }


                // ウェイト値はそのまま、ボーンのINDEXは反転リストがあれば差し替える
                if (newBoneWeight != null)
                {
                    for (int n = 0; n < count; n++)
                    {
                        // Weights stay the same; only the four bone indices go through the remap,
                        // when one was built.
                        newBoneWeight[n + count] = oriWeight[n];
                        if ( boneIndexMap != null)
                        {
                            newBoneWeight[n + count].boneIndex0 = boneIndexMap[newBoneWeight[n + count].boneIndex0];
                            newBoneWeight[n + count].boneIndex1 = boneIndexMap[newBoneWeight[n + count].boneIndex1];
                            newBoneWeight[n + count].boneIndex2 = boneIndexMap[newBoneWeight[n + count].boneIndex2];
                            newBoneWeight[n + count].boneIndex3 = boneIndexMap[newBoneWeight[n + count].boneIndex3];
                        }
                    }
                }

                //--------------------------------
                // 三角形
                int[] oriTris = mesh.triangles;
                // j is the number of triangle indices; the original list is copied unchanged into
                // the first half.
                int j = oriTris.Length;
                System.Array.Copy(oriTris, 0, newTris, 0, j);
                for (int n = 0; n < j; n++)
                {
                    // Reading the source back to front turns each triangle (a,b,c) into (c,b,a),
                    // which undoes the winding flip caused by mirroring. For example, with count =
                    // 3 and triangle (0,1,2) off the plane, the appended triangle is (5,4,3).
                    newTris[n + j] = vertexList[oriTris[j - n - 1]];
                }

                // 完成

                // 名前の変換
                string setName = mesh.name.Replace(SYMMETRY_MESH_STRING_LIST[i], string.Empty);
                mesh.name = setName;

                // メッシュ再登録
                mesh.vertices = newVertices;
                mesh.normals = newNormals;
                mesh.tangents = newTangents;
                mesh.uv = newUv0;
                mesh.uv1 = newUv1;
                mesh.uv2 = newUv2;
                mesh.colors = newColors;
                mesh.triangles = newTris;
                // Bind poses and weights are only meaningful for skinned meshes.
                if (_is_skin == true)
                {
                    mesh.bindposes = newMatrix;
                    mesh.boneWeights = newBoneWeight;
                }

                // 外接矩形
                if (_is_skin == true)
                {
                    // The stored bounds are centred on the mirror plane and their extent on that
                    // axis is widened to reach both halves, so culling covers both halves.
                    SkinnedMeshRenderer skin = (_obj as SkinnedMeshRenderer);
                    Bounds clone_bounds = skin.localBounds;
                    Vector3 center = clone_bounds.center;
                    Vector3 size = clone_bounds.size;
                    if (symx == true)
                    {
                        // Example: center x = 0.3 and size x = 0.4 cover 0.1..0.5. The result is
                        // size 1.0 centred at 0, covering -0.5..0.5 and so the mirrored -0.5..-0.1
                        // as well.
                        size[0] = size[0] + 2 * Mathf.Abs(center[0]);
                        center[0] = 0.0f;
                    }
                    else if (symy == true)
                    {
                        size[1] = size[1] + 2 * Mathf.Abs(center[1]);
                        center[1] = 0.0f;
                    }
                    else if (symz == true)
                    {
                        size[2] = size[2] + 2 * Mathf.Abs(center[2]);
                        center[2] = 0.0f;
                    }
                    clone_bounds.center = center;
                    clone_bounds.size = size;

                    skin.localBounds = clone_bounds;
                }
            }
        }

        //--------------------------------------
        void Awake()
        {
            // Skinned meshes are handled first, then mesh filters. Without includeInactive,
            // components on inactive children are not converted.
            SkinnedMeshRenderer[] targets = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer target in targets)
            {
                __ConvertSymmetry(target, true);
            }
            MeshFilter[] targets2 = gameObject.GetComponentsInChildren<MeshFilter>();
            foreach (MeshFilter target in targets2)
            {
                __ConvertSymmetry(target, false);
            }
        }
    }
