/*
 * Builds ribbon meshes from lists of points, attaches them to a GameObject, and then lets callers
 * move, recolor, remap or animate the vertex colors. The static CreateObject overloads wrap single
 * arrays into jagged arrays, gather their textures, and pass everything to one private
 * CreateObject, which adds a Liner and calls Setup; the instance CreateLine overloads call Setup
 * on the object they sit on. Setup picks CreateMesh2D or CreateMesh3D by point type, then adds a
 * MeshRenderer with one material per texture and a MeshFilter. Each point gives two vertices per
 * board, and two boards when crossed; the update, color and UV methods rely on this layout and on
 * m_type to turn point indices into vertex indices. Color edits go through GetColorBuffer, which
 * hands back the shared m_vcolors array once CreateSharingColorBuffer has filled it, and otherwise
 * a new copy of the mesh colors.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// 線オブジェクトクラス（メッシュ基準）
/// </summary>
public class Liner : MonoBehaviour
{
    /// <summary>
    /// Turns degrees into radians and halves them in one multiply, so CreateMesh2D gets the cosine
    /// of half the turn angle at each point.
    /// </summary>
    private static readonly float Deg2RadHalf = Mathf.Deg2Rad * 0.5f;

    /// <summary>
    /// 線色
    /// </summary>
    public Color color
    {
        get { return m_color; }
        // Stores the color, then writes it to every material on the renderer; with no renderer
        // only the field changes.
        set
        {
            m_color = value;

            Material[] mats = materials;
            if (mats != null)
            {
                foreach (Material mat in mats)
                {
                    mat.color = m_color;
                }
            }
        }
    }
    /// <summary>
    /// Starts white, which matches the white tint Setup gives each new material.
    /// </summary>
    private Color m_color = Color.white;

    /// <summary>
    /// α値
    /// （0.0 - 1.0）
    /// </summary>
    public float alpha
    {
        get { return m_color.a; }
        // Changes only the alpha channel, then assigns the whole color back so the color setter
        // pushes it to the materials; e.g. white with alpha 0.5 makes every material (1, 1, 1,
        // 0.5).
        set
        {
            m_color.a = value;
            color = m_color;
        }
    }

    /// <summary>
    /// 頂点カラー
    /// </summary>
    public Color32 Vcolor
    {
        // Gives every vertex the same color. When the shared buffer exists it is overwritten in
        // place, so later range edits start from this color.
        set
        {
            Mesh mesh = GetMesh;
            if (!mesh)
                return;

            Color32[] vertices_colors = GetColorBuffer();

            for (int i = 0, max = vertices_colors.Length; i < max; ++i)
            {
                vertices_colors[i] = value;
            }

            mesh.colors32 = vertices_colors;
        }
    }

    /// <summary>
    /// マテリアル（０番）
    /// </summary>
    public Material[] materials
    {
        // Returns null when there is no renderer, so callers such as the color setter must check
        // for null.
        get
        {
            if (gameObject && gameObject.renderer)
            {
                return gameObject.renderer.materials;
            }

            return null;
        }
        set
        {
            if (gameObject && gameObject.renderer)
            {
                gameObject.renderer.materials = value;
            }
        }
    }

    /// <summary>
    /// メッシュ取得プロパティ
    /// </summary>
    public Mesh GetMesh
    {
        // Returns null when the object has no MeshFilter; every mesh edit in this class reads the
        // mesh through here.
        get
        {
            MeshFilter meshFilter = GetComponent<MeshFilter>();

            if (!meshFilter)
                return null;

            return meshFilter.mesh;
        }
    }

    /// <summary>
    /// 直接アニメーション中か
    /// </summary>
    public bool IsAnimation
    {
        // True only while one of the color or UV coroutine loops is running; it is cleared when
        // the loop ends.
        get { return m_is_animation; }
    }

    /// <summary>
    /// ライン
    /// LOOPはシェーダーで処理
    /// </summary>
    /// <typeparam name="T">
    /// Vector2 or Vector3（配列）
    /// </typeparam>
    /// <param name="_pointArray">
    /// 座標配列（二次元配列）
    /// </param>
    /// <param name="_texture">
    /// テクスチャ
    /// </param>
    /// <param name="_width">
    /// メッシュ幅
    /// </param>
    /// <param name="_shader">
    /// 使用シェーダー
    /// </param>
    /// <param name="isCross">
    /// 5Crossではないライン
    /// </param>
    /// <returns>
    /// 成功：ラインオブジェクト
    /// 失敗：null
    /// </returns>
    public static GameObject CreateObject<T>(T[] _pointArray, Texture _texture, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        // Wraps the one array as a single strip and passes a one-texture array, so the line gets
        // one submesh and one material.
        T[][] _p_arr = new T[][] { _pointArray };
        return CreateObject<T>(
            _p_arr,
            _width,
            _height,
            _shader,
            false,
            _isCross,
            new Texture[] { _texture }
        );
    }
    /// <summary>
    /// Same as the shader overload, but each new material takes the shader and settings of
    /// _material instead.
    /// </summary>
    public static GameObject CreateObject<T>(T[] _pointArray, Texture _texture, float _width = 1.0f, Material _material = null, bool _isCross = false, float _height = 1.0f)
    {
        T[][] _p_arr = new T[][] { _pointArray };
        return CreateObject<T>(
            _p_arr,
            _width,
            _height,
            _material,
            false,
            _isCross,
            new Texture[] { _texture }
        );
    }
    /// <summary>
    /// The jagged array is forwarded as is; each inner array becomes its own strip in the same
    /// mesh, and no quad joins one strip to the next.
    /// </summary>
    public static GameObject CreateObject<T>(T[][] _pointArray, Texture _texture, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        return CreateObject<T>(
            _pointArray,
            _width,
            _height,
            _shader,
            false,
            _isCross,
            new Texture[] { _texture }
        );
    }

    /// <summary>
    /// 矢印（配列分）
    /// </summary>
    /// <typeparam name="T">
    /// Vector2 or Vector3（配列）
    /// </typeparam>
    /// <param name="_pointArray">
    /// 座標配列
    /// Vector2 or Vector3
    /// arg2 - [0] := Top end
    /// arg2 - [last] := Button end
    /// </param>
    /// <param name="_tailTex">
    /// 配列開始アローテクスチャ
    /// </param>
    /// <param name="_bodyTex">
    /// アロー連結テクスチャ
    /// </param>
    /// <param name="_headTex">
    /// 配列終了アローテクスチャ
    /// </param>
    /// <param name="_width">
    /// 配列幅
    /// </param>
    /// <param name="_shader">
    /// 使用するシェーダー
    /// </param>
    /// <param name="isCross">
    /// cross 表示を行うか
    /// </param>
    /// <returns>
    /// 配列オブジェクト
    /// </returns>
    public static GameObject CreateObject<T>(T[] _pointArray, Texture _tailTex, Texture _bodyTex, Texture _headTex, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        // The textures are passed in the order tail, body, head, and they become materials 0, 1
        // and 2. Material 0 covers the first segment of the first list, material 2 the last
        // segment of the last list, and material 1 all the segments between them.
        T[][] _p_arr = new T[][] { _pointArray };
        return CreateObject<T>(
            _p_arr,
            _width,
            _height,
            _shader,
            true,
            _isCross,
            new Texture[] { _tailTex, _bodyTex, _headTex }
        );
    }

    /// <summary>
    /// Same as the single-array arrow overload, for several strips; the ends of the inner strips
    /// fall into the body submesh.
    /// </summary>
    public static GameObject CreateObject<T>(T[][] _pointArray, Texture _tailTex, Texture _bodyTex, Texture _headTex, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        return CreateObject<T>(
            _pointArray,
            _width,
            _height,
            _shader,
            true,
            _isCross,
            new Texture[] { _tailTex, _bodyTex, _headTex }
        );
    }

    /// <summary>
    /// Shader path: passes a null material, so Setup uses the shader or its default.
    /// </summary>
    private static GameObject CreateObject<T>(T[][] _pointArray, float _width, float _height, Shader _shader, bool _isArrow, bool _isCross, params Texture[] _textureArray)
    {
        return CreateObject<T>(_pointArray, _width, _height, null, _shader, _isArrow, _isCross, _textureArray);
    }
    /// <summary>
    /// Material path: passes a null shader; Setup checks the material first, so the shader argument
    /// would not matter here anyway.
    /// </summary>
    private static GameObject CreateObject<T>(T[][] _pointArray, float _width, float _height, Material _material, bool _isArrow, bool _isCross, params Texture[] _textureArray)
    {
        return CreateObject<T>(_pointArray, _width, _height, _material, null, _isArrow, _isCross, _textureArray);
    }

    private static GameObject CreateObject<T>(T[][] _pointArray, float _width, float _height, Material _material, Shader _shader, bool _isArrow, bool _isCross, params Texture[] _textureArray)
    {
        // The object is created first, because Setup adds the renderer and filter to it.
        GameObject lineObj = new GameObject("Line");

        //!< LinerCompornentは
        //　cross 表示は　Mesh　数が増えるだけなので分ける必要ない
        Liner liner = lineObj.AddComponent<Liner>();

        bool result = false;

        {
            result = Setup<T>(lineObj, _pointArray, _width, _height, _isArrow, _isCross, _material, _shader, _textureArray);
        }

        // On failure the object is destroyed and the caller gets null. Object.Destroy takes effect
        // at the end of the frame, so the liner reference is still usable on the next line.
        if (!result && lineObj)
        {
            Destroy(lineObj);
            lineObj = null;
        }

        // ChangeVertexColor and ExChangeVertexUV read m_type later to scale point indices to
        // vertex indices.
        liner.m_type = (_isCross) ? Type.CrossLine : Type.Line;

        return lineObj;
    }

    /// <summary>
    /// 基礎オブジェクト構築
    /// </summary>
    /// <typeparam name="T">
    /// Vector2 or Vector3
    /// </typeparam>
    /// <param name="_lineObj">
    /// 構築するオブジェクト
    /// </param>
    /// <param name="_pointArray">
    /// 座標配列
    /// </param>
    /// <param name="_width">
    /// メッシュ幅
    /// </param>
    /// <param name="_shader">
    /// 使用シェーダー
    /// </param>
    /// <param name="_isArrow">
    /// 矢印の有無を設定する
    /// </param>
    /// <param name="_textureArray">
    /// 利用するテクスチャ
    /// _tex[0] -> primitive
    /// _tex[1] -> arrow
    /// </param>
    /// <returns>
    /// true 成功
    /// false 失敗
    /// </returns>
    private static bool Setup<T>(GameObject _lineObj, T[][] _pointArray, float _width, float _height, bool _isArrow, bool _isCross, Material _material, Shader _shader, Texture[] _textureArray)
    {
        // Fails on a missing object, an empty outer array or an empty texture array, before any
        // component is added.
        if (!_lineObj || _pointArray.Length <= 0 || _textureArray.Length <= 0)
        {
            return false;
        }

        // テクスチャサイズ取得
        Vector2 texSize = Vector2.zero;
        // Arrows take their size from the body texture at index 1, lines from their only texture.
        // Only CreateMesh3D reads this size, using its width to scale U.
        if (_isArrow)
        {
            texSize.x = _textureArray[1].width;
            texSize.y = _textureArray[1].height;
        }
        else
        {
            texSize.x = _textureArray[0].width;
            texSize.y = _textureArray[0].height;
        }

        Mesh mesh = null;
        // Any T other than Vector2 or Vector3 leaves mesh null, so Setup returns false and the
        // object keeps only its Liner.
        if (_pointArray is Vector2[][])
        {
            mesh = CreateMesh2D(_pointArray as Vector2[][], _width, _height, _isArrow, _isCross, texSize);
        }
        else if (_pointArray is Vector3[][])
        {
            mesh = CreateMesh3D(_pointArray as Vector3[][], _width, _isArrow, _isCross, texSize);
        }

        if (!mesh)
        {
            return false;
        }

        // The renderer is added only after the mesh has been built, so a failed build adds no
        // components.
        MeshRenderer meshRender = _lineObj.AddComponent<MeshRenderer>();

        // There is one material per texture, which matches the submesh count: 1 for a line and 3
        // for an arrow. Each access to renderer.materials returns a fresh copy, so the materials
        // are built in a local array and handed to the renderer once they are complete.
        Material[] mats = new Material[_textureArray.Length];

        for (int i = 0; i < _textureArray.Length; ++i)
        {
            // Precedence: a given material wins over a given shader, and the default Diffuse
            // lookup is used only when neither is given.
            if (_material)
            {
                mats[i] = new Material(_material.shader);
                ShaderBank.MaterialShaderCopy(ref mats[i], _material);
            }
            else if (_shader)
            {
                // シェーダーつけるだけ
                mats[i] = new Material(_shader);
            }
            else
            {
                // デフォルトは Diffuseで
                mats[i] = new Material(ShaderBank.Find("Diffuse", false));
            }

            // The material is named after its shader.
            mats[i].name = mats[i].shader.name;

            // Material i gets texture i. Its tint starts white, and the color property can change
            // it later.
            mats[i].mainTexture = _textureArray[i];
            mats[i].color = Color.white;
        }

        meshRender.materials = mats;

        MeshFilter meshFilter = _lineObj.AddComponent<MeshFilter>();

        // The mesh is assigned last; after this GetMesh can find it.
        meshFilter.mesh = mesh;

        return true;
    }

    /// <summary>
    /// メッシュ構築（2次元座標モード）
    /// </summary>
    /// <param name="_pointArray">
    /// 座標配列
    /// </param>
    /// <param name="_width">
    /// 幅
    /// </param>
    /// <returns>
    /// メッシュオブジェクト
    /// </returns>
    private static Mesh CreateMesh2D(Vector2[][] _pointArray, float _width, float _height, bool _isArrow, bool _isCross, Vector2 _texSize)
    {
        // 座標の数
        if (_pointArray.Length <= 0)
            return null;

        // Counts points across all strips; e.g. strips of 3 and 4 points give 7 points, 14
        // vertices and 6 * (7 - 2) = 30 indices, which is 5 quads.
        int pointNum = 0;
        foreach (Vector2[] v2_arr in _pointArray)
        {
            pointNum += v2_arr.Length;
        }

        // Each vertex sits half the width from its point, one on each side.
        float wide = 0.5f * _width;

        // 各座標ごとに平均線を計算して，π/2で回転させて四角形を構築させる
        Vector3[] vertices = new Vector3[2 * pointNum];
        // Each segment between neighbouring points is one quad of 6 indices. A one-point array
        // gives zero triangles, but the direction read below needs at least 2 points. Each
        // sub-array is built on its own, so no quad joins the end of one list to the next.
        int[] triangleIndices = new int[6 * (pointNum - _pointArray.Length)];

        // 偏りを抑制させるためにFor文のループ順序に気を付けよう
        {
            // vertexIndex moves on by 2 per point through all the strips, so each strip's vertices
            // follow the previous strip's in one array.
            int vertexIndex = 0;
            int triangleIndex = 0;

            for (int outCount = 0; outCount < _pointArray.Length; ++outCount)
            {
                Vector2[] points = _pointArray[outCount];

                // 始点方向
                Vector2 forward = points[1] - points[0];

                // The turn angle at the first point is 0, because forward starts as its own first
                // segment.
                Vector2 vn;

                int maxIndex = points.Length - 1;

                for (int inCount = 0; inCount < points.Length; ++inCount)
                {
                    // 次の頂点までのベクトル計算
                    int preIndex = Mathf.Max(inCount - 1, 0);
                    // The indices are clamped, so end points use a one-sided difference and inner
                    // points a central one; for (0,0),(1,0),(2,1) the middle point uses (2,1) -
                    // (0,0) = (2,1).
                    int nextIndex = Mathf.Min(inCount + 1, maxIndex);
                    int curIdx = Mathf.Min(inCount, maxIndex);

                    Vector2 lineNormal = points[nextIndex] - points[preIndex];

                    // Rotating the direction by -90 degrees gives the side offset; (2,1) becomes
                    // (1,-2). For a line along +x the +vn vertex lies below the point.
                    vn.x = lineNormal.y;
                    vn.y = -lineNormal.x;

                    // ベクトル更新
                    Vector2 nearestNear = forward;
                    float sita = 0.0f;

                    // The outgoing segment of this point. At the last point next equals current,
                    // so the previous direction is kept and the turn there is 0.
                    if (points[nextIndex] != points[curIdx])
                    {
                        nearestNear = points[nextIndex] - points[curIdx];
                    }

                    // 角度の計算 [0～180]
                    // -> 160°以上や、20°以下になると angleが 0 or 2になったりするので絶対値に直す
                    sita = Mathf.Abs(Mathf.Cos(Vector2.Angle(forward, nearestNear) * Deg2RadHalf)) + 0.001f;

                    // 調整
                    sita = Mathf.Pow(sita, 2);

                    // The outgoing direction becomes the incoming direction for the next point's
                    // angle test.
                    forward = nearestNear;

                    // Calcarate rotation
                    vn = wide * vn.normalized / sita;
                    // The +offset vertex takes the even index and the -offset vertex the odd one;
                    // the UV pass gives them V 0 and V 1. Corners are widened by 1/sita: straight
                    // gives about 1.002, so the offset is about 0.998 * wide; a 90-degree turn
                    // gives cos 45 = 0.7071, then 0.7081, squared 0.5014, so about 1.994 * wide.
                    // The 0.001 keeps a full reversal, cos 90 = 0, from dividing by zero, but the
                    // offset then grows to about a million times wide.
                    vertices[vertexIndex] = points[inCount] + vn;
                    vertices[vertexIndex + 1] = points[inCount] - vn;

                    // Calcarate triangles
                    if (inCount < maxIndex)
                    {
                        // Two triangles join this point's pair to the next point's pair; e.g.
                        // vertexIndex 4 gives 4,5,6 and 6,5,7.
                        int cnt = vertexIndex;
                        triangleIndices[triangleIndex] = cnt;
                        triangleIndex++;
                        triangleIndices[triangleIndex] = cnt + 1;
                        triangleIndex++;
                        triangleIndices[triangleIndex] = cnt + 2;
                        triangleIndex++;
                        triangleIndices[triangleIndex] = cnt + 2;
                        triangleIndex++;
                        triangleIndices[triangleIndex] = cnt + 1;
                        triangleIndex++;
                        triangleIndices[triangleIndex] = cnt + 3;
                        triangleIndex++;
                    }

                    vertexIndex += 2;
                }
            }
        }

        // テクスチャマッピング UV座標（uncounted）
        Vector2[] uvList = new Vector2[vertices.Length];

        // テクスチャのUV貼りつけ処理
        // -> 繋がっているラインは繋げてほしい
        {
            // This pass walks the vertices in the same order as the position pass, so index 2k and
            // 2k+1 still belong to point k.
            int vertexIndex = 0;

            foreach (Vector2[] points in _pointArray)
            {
                // Starting prePos at the first point makes the first U 0; each strip starts again
                // at 0.
                Vector2 prePos = points[0];
                float uvX = 0.0f;

                int outVertexIdx = vertexIndex;

                foreach (Vector2 curPos in points)
                {
                    // U grows by distance over _height, so the texture repeats once per _height
                    // units; e.g. (0,0),(3,0),(3,4) with _height 1 gives U 0, 3, 7.
                    uvX += (curPos - prePos).magnitude / _height;
                    uvList[vertexIndex].x = uvX;
                    uvList[vertexIndex].y = 0.0f;

                    uvList[vertexIndex + 1].x = uvX;
                    uvList[vertexIndex + 1].y = 1.0f;

                    prePos = curPos;
                    vertexIndex += 2;
                }

                // For arrows the first segment of each strip is forced to span U 0 to 1 once; in
                // the example above U becomes 0, 1, 7.
                if (_isArrow)
                {
                    uvList[outVertexIdx + 0].x = 0.0f;
                    uvList[outVertexIdx + 1].x = 0.0f;
                    uvList[outVertexIdx + 2].x = 1.0f;
                    uvList[outVertexIdx + 3].x = 1.0f;
                }
            }
        }

        // メッシュを構築する
        Mesh mesh = new Mesh();

        if (mesh)
        {
            // Vertices are set before any triangles, because Unity rejects indices past the
            // current vertex count.
            mesh.vertices = vertices;

            if (_isArrow)
            {
                mesh.name = "ArrowMesh";

                // アロー部を内部で切り替え
                int[] headArrowIndex = new int[6];
                // The first quad becomes submesh 0 and the last quad submesh 2. This maps onto the
                // three materials, tail, body and head. With 2 points the one quad is both, and
                // the body is empty.
                int[] linkIndices = new int[Math.Max(triangleIndices.Length - 12, 0)];
                int[] tailArrowIndex = new int[6];

                int offset = 0;
                // Example with 4 points: 18 indices, so the first quad is 0 to 5, the body 6 to 11
                // and the last quad 12 to 17. With 2 points the body is empty, and copying 0 items
                // from offset 6 is allowed.
                Array.Copy(triangleIndices, offset, headArrowIndex, 0, 6);

                offset += 6;
                Array.Copy(triangleIndices, offset, linkIndices, 0, linkIndices.Length);

                offset = triangleIndices.Length - 6;
                Array.Copy(triangleIndices, offset, tailArrowIndex, 0, 6);

                // The submesh count must be 3 before SetTriangles can write submeshes 1 and 2.
                mesh.subMeshCount = 3;
                mesh.SetTriangles(headArrowIndex, 0);
                mesh.SetTriangles(linkIndices, 1);
                mesh.SetTriangles(tailArrowIndex, 2);
            }
            else
            {
                mesh.name = "LineMesh";
                // A plain line has one submesh, matching its single material.
                mesh.triangles = triangleIndices;
            }

            // The UV array has one entry per vertex, which matches the vertex array set above.
            mesh.uv = uvList;

            // 法線
            mesh.RecalculateNormals();
            // Bounds are recomputed from the new vertices so culling uses the ribbon's real
            // extent.
            mesh.RecalculateBounds();
            // ハードに余分あれば変えましょう
            mesh.Optimize();
        }

        return mesh;
    }

    /// <summary>
    /// メッシュ構築（3次元座標）
    /// </summary>
    /// <param name="_pointArray">
    /// 座標配列
    /// </param>
    /// <param name="_width">
    /// 幅
    /// </param>
    /// <returns>
    /// メッシュオブジェクト
    /// </returns>
    private static Mesh CreateMesh3D(Vector3[][] _pointArray, float _width, bool _isArrow, bool _isCross, Vector2 _texSize)
    {
        // 座標の数
        if (_pointArray.Length <= 0)
            return null;

        // Totals the points as in the 2D path; each point then gets 2 * crossBoardNum vertices.
        int pointNum = 0;
        foreach (Vector3[] v3_arr in _pointArray)
        {
            pointNum += v3_arr.Length;
        }

        // 各座標ごとに平均線を計算して，π/2で回転させて四角形を構築させる
        int crossBoardNum = (_isCross) ? 2 : 1;

        float wide = 0.5f * _width;

        // Per point the layout is board 0's pair, then board 1's pair; e.g. a crossed strip of 3
        // points has 12 vertices and 6 * 2 * 2 = 24 indices.
        Vector3[] vertices = new Vector3[2 * pointNum * crossBoardNum];
        int[] triangleIndices = new int[6 * (pointNum - _pointArray.Length) * crossBoardNum];

        // 偏りを抑制させるためにFor文のループ順序に気を付けよう
        {
            int vertexIndex = 0;
            int triangleIndex = 0;

            foreach (Vector3[] points in _pointArray)
            {
                // earlyVec carries board 0's offset into board 1 at the same point. preVec keeps
                // the last board-0 offset so the side can stay consistent from point to point.
                Vector3 earlyVec = Vector2.zero;
                Vector3 preVec = Vector2.zero;
                int maxIndex = points.Length - 1;

                for (int inCount = 0; inCount < points.Length; ++inCount)
                {
                    for (int boardCnt = 0; boardCnt < crossBoardNum; ++boardCnt)
                    {
                        // 次の頂点までのベクトル計算
                        int preIndex = Mathf.Max(inCount - 1, 0);
                        int nextIndex = Mathf.Min(inCount + 1, maxIndex);

                        // The same clamped central difference as in 2D, giving the local line
                        // direction.
                        Vector3 lineNormal = points[nextIndex] - points[preIndex];

                        // 四角形の中心線ベクトル
                        if (boardCnt == 0)
                        {
                            // Board 0 lies flat: direction cross up is horizontal and
                            // perpendicular to the line. Only a direction exactly equal to
                            // Vector3.up takes the forward fallback, where the cross product would
                            // be zero.
                            earlyVec = lineNormal == Vector3.up
                                ? Vector3.forward
                                : Vector3.Cross(lineNormal, Vector3.up);

                            // The offset is flipped when it points against the previous one, so
                            // the ribbon does not twist. E.g. (1,0,0) cross up is (0,0,1); a
                            // reversed direction gives (0,0,-1), and the flip turns it back to
                            // (0,0,1).
                            if (preVec != Vector3.zero && Vector3.Dot(earlyVec, preVec) < 0.0f)
                            {
                                earlyVec = -earlyVec;
                            }

                            // preVec stores the scaled offset; only the sign of the next dot
                            // product depends on it.
                            earlyVec = wide * earlyVec.normalized;
                            preVec = earlyVec;
                        }
                        else
                        {
                            // Board 1 is perpendicular to both the line and board 0; direction
                            // (1,0,0) with board 0 at (0,0,w) gives (0,-w,0), a vertical board, so
                            // the two boards form a cross seen along the line.
                            earlyVec = Vector3.Cross(lineNormal, earlyVec);
                            earlyVec = wide * earlyVec.normalized;
                        }

                        vertices[vertexIndex] = points[inCount] + earlyVec;
                        vertices[vertexIndex + 1] = points[inCount] - earlyVec;

                        // The same board's pair at the next point sits 2 * crossBoardNum further
                        // on. Crossed, point 0 gives 0,1,4,4,1,5 for board 0 and 2,3,6,6,3,7 for
                        // board 1.
                        if (inCount < maxIndex)
                        {
                            int cnt = vertexIndex;
                            triangleIndices[triangleIndex] = cnt;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 1;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 2 * crossBoardNum;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 2 * crossBoardNum;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 1;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 3 + 2 * (crossBoardNum - 1);
                            triangleIndex++;
                        }

                        vertexIndex += 2;
                    }

                }
            }
        }

        // テクスチャマッピング UV座標（uncounted）
        Vector2[] uvList = new Vector2[vertices.Length];

        // テクスチャのUV貼りつけ処理
        // -> 繋がっているラインは繋げてほしい
        {
            int vertexIndex = 0;
            foreach (Vector3[] points in _pointArray)
            {
                Vector3 prePos = points[0];
                float uvX = 0.0f;

                int outVertexIdx = vertexIndex;

                foreach (Vector3 curPos in points)
                {
                    // U grows by distance over the texture's pixel width; with a 256-wide texture
                    // U rises by 1 every 256 units. Both boards of a point share the same U.
                    uvX += (curPos - prePos).magnitude / _texSize.x;

                    for (int i = 0; i < crossBoardNum; ++i)
                    {
                        uvList[vertexIndex].x = uvX;
                        uvList[vertexIndex].y = 0.0f;

                        uvList[vertexIndex + 1].x = uvX;
                        uvList[vertexIndex + 1].y = 1.0f;

                        prePos = curPos;
                        vertexIndex += 2;
                    }
                }

                if (_isArrow)
                {
                    for (int i = 0; i < crossBoardNum; ++i)
                    {
                        int offset = 2 * i;
                        uvList[outVertexIdx + 0 + offset].x = 0.0f;
                        uvList[outVertexIdx + 1 + offset].x = 0.0f;
                        // Arrow ends get U 0 to -1 here, while the 2D path uses 0 to 1. Each
                        // board's pair at the first two points is set; each point holds
                        // 2 * crossBoardNum vertices.
                        uvList[outVertexIdx + 2 * crossBoardNum + offset].x = -1.0f;
                        uvList[outVertexIdx + 2 * crossBoardNum + 1 + offset].x = -1.0f;
                    }
                }
            }
        }

        // メッシュを構築する
        Mesh mesh = new Mesh();

        if (mesh)
        {
            mesh.vertices = vertices;

            if (_isArrow)
            {
                mesh.name = "ArrowMesh";

                // Because the board loop is inner, the first segment's quads for both boards sit
                // next to each other. Crossed with 4 points gives 36 indices: 0 to 11 head, 12 to
                // 23 body, 24 to 35 tail.
                int[] headArrowIndex = new int[6 * crossBoardNum];
                // Each board adds 6 indices to the first and last segments, so the head and tail
                // take 6 * crossBoardNum each and the body keeps the rest. With 2 points the one
                // segment is both, and the body is empty.
                int[] linkIndices = new int[Math.Max(triangleIndices.Length - 12 * crossBoardNum, 0)];
                int[] tailArrowIndex = new int[6 * crossBoardNum];

                int offset = 0;

                Array.Copy(triangleIndices, offset, headArrowIndex, 0, headArrowIndex.Length);
                offset += headArrowIndex.Length;

                Array.Copy(triangleIndices, offset, linkIndices, 0, linkIndices.Length);
                offset = triangleIndices.Length - tailArrowIndex.Length;

                Array.Copy(triangleIndices, offset, tailArrowIndex, 0, tailArrowIndex.Length);

                // Three submeshes, one for each of the three arrow materials.
                mesh.subMeshCount = 3;
                mesh.SetTriangles(headArrowIndex, 0);
                mesh.SetTriangles(linkIndices, 1);
                mesh.SetTriangles(tailArrowIndex, 2);
            }
            else
            {
                mesh.name = "LineMesh";
                mesh.triangles = triangleIndices;
            }

            mesh.uv = uvList;
            // 法線
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            // ハードに余分あれば変えましょう
            mesh.Optimize();
        }

        // The mesh is returned to Setup, which puts it on the MeshFilter.
        return mesh;
    }

    /// <summary>
    /// 座標配列の移しかえ
    /// </summary>
    /// <param name="_from">
    /// 移す座標配列
    /// </param>
    /// <returns>
    /// 3次元座標配列
    /// </returns>
    private Vector3[] ConvertVector2ToVector3(Vector2[] _from)
    {
        // Null or empty input gives an empty array, not null; each Vector2 becomes a Vector3 with
        // z = 0.
        if (_from == null || _from.Length == 0)
            return new Vector3[0];

        int num = _from.Length;

        Vector3[] retArr = new Vector3[num];

        for (int i = 0; i < num; ++i)
        {
            retArr[i] = _from[i];
        }

        return retArr;
    }

    /// <summary>
    /// 線作成
    /// </summary>
    /// <typeparam name="T">
    /// Vector2[] or Vector3[]
    /// </typeparam>
    /// <param name="_texture">
    /// 使用するテクスチャ
    /// </param>
    /// <param name="_width">
    /// 線の幅
    /// </param>
    /// <param name="_shader">
    /// 使用するシェーダー
    /// </param>
    /// <param name="_isCross">
    /// cross 状態にするか
    /// </param>
    /// <returns>
    /// 成功判定
    /// </returns>
    public bool CreateLine<T>(T[] _pointArray, Texture _texture, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        // Wraps the array as one strip and builds on this component's own GameObject, so Setup
        // adds the renderer and filter there.
        T[][] _p_arr = new T[][] { _pointArray };
        return this.CreateLine<T>(_p_arr, _texture, _width, _shader, _isCross, _height);
    }

    public bool CreateLine<T>(T[][] _pointArray, Texture _texture, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        // m_type is set before Setup, so it changes even when Setup fails.
        m_type = (_isCross) ? Type.CrossLine : Type.Line;
        return Setup<T>(gameObject, _pointArray, _width, _height, false, _isCross, null, _shader, new Texture[] { _texture });
    }

    /// <summary>
    /// 配列生成
    /// </summary>
    /// <typeparam name="T">
    /// Vector2 or Vector3
    /// </typeparam>
    /// <param name="_pointArray">
    /// 座標配列
    /// arg2[0] := Top end
    /// arg2[last] := Button end
    /// Emptyで挿入した時に傍点で回る
    /// </param>
    /// <param name="_tailTex">
    /// 配列先頭テクスチャ
    /// </param>
    /// <param name="_bodyTex">
    /// 配列連結テクスチャ
    /// </param>
    /// <param name="_headTex">
    /// 配列先端テクスチャ
    /// </param>
    /// <param name="_width">
    /// 配列幅
    /// </param>
    /// <param name="_shader">
    /// 配列表示シェーダー
    /// </param>
    /// <param name="_isCross">
    /// cross_mesh か
    /// </param>
    /// <returns>
    /// 成功判定
    /// </returns>
    public bool CreateLine<T>(T[] _pointArray, Texture _tailTex, Texture _bodyTex, Texture _headTex, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        // The arrow form of CreateLine for one array; it wraps the array and forwards it.
        T[][] _p_arr = new T[][] { _pointArray };
        return this.CreateLine<T>(_p_arr, _tailTex, _bodyTex, _headTex, _width, _shader, _isCross, _height);
    }

    public bool CreateLine<T>(T[][] _pointArray, Texture _tailTex, Texture _bodyTex, Texture _headTex, float _width = 1.0f, Shader _shader = null, bool _isCross = false, float _height = 1.0f)
    {
        m_type = (_isCross) ? Type.CrossLine : Type.Line;
        // The textures go in the same tail, body, head order as in the static arrow factory.
        return Setup<T>(gameObject, _pointArray, _width, _height, true, _isCross, null, _shader, new Texture[] { _tailTex, _bodyTex, _headTex });
    }

    /// <summary>
    /// 座標更新
    /// </summary>
    /// <typeparam name="T">
    /// Vector2[] or Vector3[]
    /// </typeparam>
    /// <param name="_pointArray">
    /// 更新する座標配列
    /// </param>
    /// <param name="_width">
    /// 線の太さ
    /// </param>
    /// <returns>
    /// 成功判定
    /// </returns>
    public bool UpdateVertices<T>(T[] _pointArray, float _width = 1.0f, bool _isCross = false)
    {
        // Only Vector2[] and Vector3[] are accepted; 2D points get z = 0. Triangles and UVs are
        // not touched, so the new points must give the same vertex count as the mesh was built
        // with.
        Vector3[] _conv_pointArray;

        if (_pointArray is Vector2[])
        {
            _conv_pointArray = ConvertVector2ToVector3(_pointArray as Vector2[]);
        }
        else if (_pointArray is Vector3[])
        {
            _conv_pointArray = _pointArray as Vector3[];
        }
        else
        {
            return false;
        }

        // The points are passed as one strip, with the mesh taken from this object's MeshFilter.
        return UpdateVertics(GetMesh, new Vector3[][] { _conv_pointArray }, _width, _isCross);
    }

    /// <summary>
    /// 座標更新
    /// </summary>
    /// <param name="_mesh">
    /// 構築するメッシュ
    /// </param>
    /// <param name="_pointArray">
    /// 構築する座標配列
    /// </param>
    /// <param name="_width">
    /// 線の太さ
    /// </param>
    /// <returns>
    /// 成功判定
    /// </returns>
    private bool UpdateVertics(Mesh _mesh, Vector3[][] _pointArray, float _width, bool _isCross)
    {
        // Rewrites only vertex positions. Board 0 uses direction cross up with no sign flip and no
        // corner widening, and board 1 is board 0 cross forward.
        if (_pointArray.Length <= 0 || !_mesh)
            return false;

        int pointNum = 0;
        foreach (Vector3[] v3_arr in _pointArray)
        {
            pointNum += v3_arr.Length;
        }

        // 各座標ごとに平均線を計算して，π/2で回転させて四角形を構築させる
        int crossBoardNum = (_isCross) ? 2 : 1;

        float wide = 0.5f * _width;

        // Same size and per-point board order as CreateMesh3D, so the existing indices still
        // match.
        Vector3[] vertices = new Vector3[2 * pointNum * crossBoardNum];
        {
            int vertexIndex = 0;

            foreach (Vector3[] points in _pointArray)
            {
                Vector3 earlyVec = Vector2.zero;
                int maxIndex = points.Length - 1;

                for (int inCount = 0; inCount < points.Length; ++inCount)
                {
                    for (int boardCnt = 0; boardCnt < crossBoardNum; ++boardCnt)
                    {
                        // 次の頂点までのベクトル計算
                        int preIndex = Mathf.Max(inCount - 1, 0);
                        int nextIndex = Mathf.Min(inCount + 1, maxIndex);

                        // 四角形の中心線ベクトル
                        if (boardCnt == 0)
                        {
                            // E.g. direction (1,0,0) gives (0,0,1), which is then scaled to half
                            // the width.
                            earlyVec = Vector3.Cross(points[nextIndex] - points[preIndex], Vector3.up);
                        }
                        else
                        {
                            earlyVec = Vector3.Cross(earlyVec, Vector3.forward);
                        }

                        earlyVec = wide * earlyVec.normalized;

                        vertices[vertexIndex] = points[inCount] + earlyVec;
                        vertices[vertexIndex + 1] = points[inCount] - earlyVec;

                        vertexIndex += 2;
                    }
                }
            }
        }

        // Assigning the positions replaces the mesh's vertices; normals and bounds are left as
        // they were.
        _mesh.vertices = vertices;

        return true;
    }

    /// <summary>
    /// Only Vector3[] is accepted. The side offsets come from _wideArray, one vector per point,
    /// instead of being derived from the line.
    /// </summary>
    public bool UpdateVerticesLocus<T>(T[] _pointArray, Vector3[] _wideArray, float _width = 1.0f, bool _isCross = false)
    {
        Vector3[] _conv_pointArray;

        if (_pointArray is Vector3[])
        {
            _conv_pointArray = _pointArray as Vector3[];
        }
        else
        {
            return false;
        }

        // The texture size is read from the renderer's material. It is passed on, but the UV step
        // below uses point indices instead.
        Texture tex = GetComponent<MeshRenderer>().material.mainTexture;
        Vector2 texSize = new Vector2(tex.width, tex.height);

        return UpdateVerticsLocus(GetMesh, new Vector3[][] { _conv_pointArray }, new Vector3[][] { _wideArray }, _width, _isCross, texSize);
    }

    /// <summary>
    /// Rebuilds positions, triangles and UVs; the triangle count assumes a single strip, which is
    /// all the public wrapper passes.
    /// </summary>
    private bool UpdateVerticsLocus(Mesh _mesh, Vector3[][] _pointArray, Vector3[][] _wideArray, float _width, bool _isCross, Vector2 _texSize)
    {
        if (_pointArray.Length <= 0 || !_mesh)
            return false;

        int pointNum = 0;
        foreach (Vector3[] v3_arr in _pointArray)
        {
            pointNum += v3_arr.Length;
        }

        int crossBoardNum = (_isCross) ? 2 : 1;

        float wide = 0.5f * _width;

        Vector3[] vertices = new Vector3[2 * pointNum * crossBoardNum];
        int[] triangleIndices = new int[6 * (pointNum - 1) * crossBoardNum];

        // 偏りを抑制させるためにFor文のループ順序に気を付けよう
        {
            int vertexIndex = 0;
            int triangleIndex = 0;

            for (int outCount = 0; outCount < _pointArray.Length; ++outCount)
            {
                Vector3[] points = _pointArray[outCount];
                // _wideArray[outCount] must hold one vector for each point of the matching strip.
                Vector3[] normals = _wideArray[outCount];
                Vector3 earlyVec = Vector2.zero;
                int maxIndex = points.Length - 1;

                for (int inCount = 0; inCount < points.Length; ++inCount)
                {
                    for (int boardCnt = 0; boardCnt < crossBoardNum; ++boardCnt)
                    {
                        // 四角形の中心線ベクトル
                        if (boardCnt == 0)
                        {
                            // Only the direction of the given vector counts; e.g. (0,0,5) with
                            // width 2 becomes (0,0,1).
                            earlyVec = normals[inCount];
                            earlyVec = wide * earlyVec.normalized;
                        }
                        else
                        {
                            // Board 1 is board 0 cross forward, scaled to half the width.
                            earlyVec = Vector3.Cross(earlyVec, Vector3.forward);
                            earlyVec = wide * earlyVec.normalized;
                        }

                        vertices[vertexIndex] = points[inCount] + earlyVec;
                        vertices[vertexIndex + 1] = points[inCount] - earlyVec;

                        // まだ頂点数が足りてる
                        if (inCount < maxIndex)
                        {
                            // The same index pattern as CreateMesh3D, stepping 2 * crossBoardNum
                            // to the next point.
                            int cnt = vertexIndex;
                            triangleIndices[triangleIndex] = cnt;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 1;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 2 * crossBoardNum;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 2 * crossBoardNum;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 1;
                            triangleIndex++;
                            triangleIndices[triangleIndex] = cnt + 3 + 2 * (crossBoardNum - 1);
                            triangleIndex++;
                        }

                        vertexIndex += 2;
                    }

                }
            }
        }

        // テクスチャマッピング UV座標（uncounted）
        Vector2[] uvList = new Vector2[vertices.Length];

        // テクスチャのUV貼りつけ処理
        // -> 繋がっているラインは繋げてほしい
        {
            int vertexIndex = 0;
            foreach (Vector3[] points in _pointArray)
            {
                float uvX = 0.0f;

                for (int inCount = 0; inCount < points.Length; ++inCount)
                {
                    // U depends only on the index: 4 points give 0, 0.25, 0.5, 0.75, so the last
                    // point never reaches 1.
                    uvX = 1.0f / points.Length * inCount;

                    for (int i = 0; i < crossBoardNum; ++i)
                    {
                        uvList[vertexIndex].x = uvX;
                        uvList[vertexIndex].y = 0.0f;

                        uvList[vertexIndex + 1].x = uvX;
                        uvList[vertexIndex + 1].y = 1.0f;
                        vertexIndex += 2;
                    }
                }
            }
        }

        // If the mesh already holds at least as many vertices, the new ones overwrite the front of
        // the old array. The vertex count never shrinks, and the leftover vertices are no longer
        // used by the new triangles.
        Vector3[] oldVertices = _mesh.vertices;

        if (oldVertices.Length >= vertices.Length)
        {
            vertices.CopyTo(oldVertices, 0);
            vertices = oldVertices;
        }

        // Vertices are set before triangles, so indices into a larger new array are accepted.
        _mesh.vertices = vertices;
        _mesh.triangles = triangleIndices;

        Vector2[] oldUVList = _mesh.uv;

        // The UVs follow the same rule as the vertices, so the UV and vertex arrays stay the same
        // length.
        if (oldUVList.Length >= uvList.Length)
        {
            uvList.CopyTo(oldUVList, 0);
            uvList = oldUVList;
        }

        _mesh.uv = uvList;
        // Normals and bounds are recomputed because the positions changed.
        _mesh.RecalculateNormals();
        _mesh.RecalculateBounds();
        // ハードに余分あれば変えましょう
        _mesh.Optimize();

        return true;
    }

    /// <summary>
    /// カラーバッファを更新する
    /// </summary>
    public bool CreateSharingColorBuffer()
    {
        // Fills m_vcolors with one entry per vertex. From then on GetColorBuffer returns this same
        // array, so color edits build up in it; entries the copy does not reach stay at the
        // all-zero Color32 default.
        Mesh mesh = GetMesh;

        if (!mesh || mesh.colors == null)
            return false;

        m_vcolors = new Color32[mesh.vertices.Length];

        mesh.colors32.CopyTo(m_vcolors, 0);

        return true;
    }

    /// <summary>
    /// Returns the shared buffer when it is filled. Otherwise it returns a new copy each call,
    /// which changes nothing until it is assigned back to mesh.colors32, as every caller here does.
    /// </summary>
    private Color32[] GetColorBuffer()
    {
        if (m_vcolors != null && m_vcolors.Length > 0)
        {
            return m_vcolors;
        }

        Mesh mesh = GetMesh;

        if (!mesh || mesh.colors == null)
            return null;

        Color32[] vcolors = new Color32[mesh.vertices.Length];

        mesh.colors32.CopyTo(vcolors, 0);

        return vcolors;
    }

    /// <summary>
    /// カラーチェンジ
    /// </summary>
    /// <param name="_color">
    /// 色
    /// </param>
    /// <param name="_idx_bgn">
    /// index 開始
    /// </param>
    /// <param name="_idx_end">
    /// index 終点
    /// </param>
    /// <param name="_dual_one_set">
    /// 色を凸 \ の形に変えるか
    /// </param>
    public void ChangeVertexColor(Color32 _color, uint _idx_bgn, uint _idx_end, bool _dual_one_set)
    {
        // With _dual_one_set the indices count points, not vertices: times 2 for a line, times 4
        // for a crossed line. E.g. crossed point 3 becomes vertex 12. Without it they are raw
        // vertex indices.
        Mesh mesh = GetMesh;

        if (!mesh)
            return;

        if (_dual_one_set)
        {
            if (m_type == Type.Line)
            {
                _idx_bgn *= 2;
                _idx_end *= 2;
            }
            else if (m_type == Type.CrossLine)
            {
                _idx_bgn *= 4;
                _idx_end *= 4;
            }
        }

        uint col_bgn = 0;
        uint col_end = 0;

        // The range is ordered, so a reversed begin and end color the same span.
        if (_idx_bgn < _idx_end)
        {
            col_bgn = _idx_bgn;
            col_end = _idx_end;
        }
        else
        {
            col_bgn = _idx_end;
            col_end = _idx_bgn;
        }

        Color32[] vertices_colors = GetColorBuffer();

        int max = vertices_colors.Length;

        // The range includes both ends and stops at the buffer length. E.g. a plain line with
        // points 1 to 2 colors vertices 2, 3 and 4: point 1's pair and the first vertex of point
        // 2.
        for (uint i = col_bgn; (i <= col_end) && (i < max); ++i)
        {
            vertices_colors[i] = _color;
        }

        // Writing the array back applies the change; with the shared buffer the same array is
        // reused next time.
        mesh.colors32 = vertices_colors;
    }

    /// <summary>
    /// マッピング切り替え
    /// 奇数位置のみ対象
    /// </summary>
    /// <param name="_idx_bgn">
    /// index 開始
    /// </param>
    /// <param name="_idx_end">
    /// index 終点
    /// </param>
    /// <param name="_dual_one_set">
    /// 切り替えを deg by deg でやるか
    /// </param>
    public void ExChangeVertexUV(uint _idx_bgn, uint _idx_end, bool _dual_one_set)
    {
        // Shifts U toward the start: each vertex pair in the range takes the U of the pair two
        // vertices further on, e.g. uv[2].x = uv[4].x and uv[3].x = uv[5].x. Index mapping and
        // ordering match ChangeVertexColor.
        Mesh mesh = GetMesh;

        if (!mesh)
            return;

        if (_dual_one_set)
        {
            if (m_type == Type.Line)
            {
                _idx_bgn *= 2;
                _idx_end *= 2;
            }
            else if (m_type == Type.CrossLine)
            {
                _idx_bgn *= 4;
                _idx_end *= 4;
            }
        }

        uint col_bgn = 0;
        uint col_end = 0;

        if (_idx_bgn < _idx_end)
        {
            col_bgn = _idx_bgn;
            col_end = _idx_end;
        }
        else
        {
            col_bgn = _idx_end;
            col_end = _idx_bgn;
        }

        // The UV check comes after the index mapping, and nothing is written if there are no UVs.
        if (!mesh || mesh.uv == null)
            return;

        // Works on a copy and assigns it back, since the UVs must be set on the mesh to take
        // effect.
        Vector2[] new_uvs = new Vector2[mesh.vertices.Length];

        mesh.uv.CopyTo(new_uvs, 0);

        int max = new_uvs.Length;
        for (uint i = col_bgn; (i <= col_end - 2) && (i < max - 2); i += 2)
        {
            new_uvs[i].x = new_uvs[i + 2].x;
            new_uvs[i + 1].x = new_uvs[i + 3].x;
        }

        mesh.uv = new_uvs;
    }

    /// <summary>
    /// アニメーション色変化
    /// </summary>
    /// <param name="_color_1st">
    /// 後 色
    /// </param>
    /// <param name="_color_2nd">
    /// 前 色
    /// </param>
    /// <param name="_sec">
    /// 変化する秒数
    /// </param>
    public void AnimChangeColor(Color32 _color_1st, Color32 _color_2nd, float _sec, float _bgn_rat, float _end_rat, float _delay_rat)
    {
        // Runs as a coroutine on this component, so it goes on across frames while the component
        // stays active.
        StartCoroutine(AnimChangeColor_Coroutine(_color_1st, _color_2nd, _sec, _bgn_rat, _end_rat, _delay_rat));
    }

    /// <summary>
    /// Two fronts sweep the color buffer: the first paints _color_1st from _bgn_rat toward _end_rat
    /// over _sec seconds, and the second paints _color_2nd, trailing by _delay_rat. E.g. 100
    /// colors, 0 to 1, delay 0.2, 2 s: at 1 s indices 0 to 49 are first color and 0 to 29 second
    /// color. A zero time skips straight to the second color over the range.
    /// </summary>
    private IEnumerator AnimChangeColor_Coroutine(Color32 _color_1st, Color32 _color_2nd, float _sec, float _bgn_rat, float _end_rat, float _delay_rat)
    {
        if (_sec == 0.0f)
        {
            ChangeVColor(_bgn_rat, _end_rat, _color_2nd);
            yield break;
        }

        Mesh mesh = GetMesh;
        if (!mesh || mesh.colors == null)
            yield break;

        Color32[] colors = GetColorBuffer();

        int color_num = colors.Length;

        m_is_animation = true;

        // The absolute value makes the second front always trail the first.
        _delay_rat = Mathf.Abs(_delay_rat);

        float time = 0.0f;
        // Both fronts start at the index of _bgn_rat; e.g. 0.25 of 100 colors is index 25.
        int idx_1st = (int)(_bgn_rat * color_num);
        int idx_2nd = idx_1st;
        while (time < _sec)
        {
            time += Time.deltaTime;

            // On the last frame time / _sec can pass 1, but Lerp clamps, so the first front stops
            // at _end_rat.
            float rat_1st = Mathf.Lerp(_bgn_rat, _end_rat, time / _sec);

            // The target is capped at the buffer length, so the write loop below stays inside the
            // array.
            int trg_idx_1st = Mathf.Min((int)(rat_1st * color_num), color_num);

            float rat_2nd = Mathf.Clamp01(rat_1st - _delay_rat);

            int trg_idx_2nd = (int)(rat_2nd * color_num);

            // The fronts only move forward; when _end_rat is below _bgn_rat the target never
            // passes the start and nothing is painted.
            while (idx_1st < trg_idx_1st)
            {
                colors[idx_1st] = _color_1st;
                idx_1st++;
            }

            while (idx_2nd < trg_idx_2nd)
            {
                colors[idx_2nd] = _color_2nd;
                idx_2nd++;
            }

            // The colors are assigned each frame, so each step shows as the sweep goes.
            mesh.colors32 = colors;

            // Waits one frame; time advances by Time.deltaTime, so the sweep follows real time,
            // not frame count.
            yield return null;
        }

        // Cleared only when the loop ends normally; the early exits above leave the flag as it
        // was.
        m_is_animation = false;
    }

    // 頂点の最大数で割る

    public void ChangeVColor(float _bgn_rat, float _end_rat, Color32 _color)
    {
        Color32[] colors = GetColorBuffer();

        if (colors == null)
            return;

        // The ratios give a half-open range [bgn, end); e.g. 8 colors from 0.25 to 0.75 paints
        // indices 2 to 5.
        int bgn = (int)(_bgn_rat * colors.Length);
        int end = (int)(_end_rat * colors.Length);

        for (int i = bgn; i < end; ++i)
        {
            colors[i] = _color;
        }

        Mesh mesh = GetMesh;

        // Written back only when a mesh exists, so a shared buffer can change even with no mesh to
        // show it.
        if (mesh)
            mesh.colors32 = colors;
    }

    /// <summary>
    /// テクスチャアニメーション
    /// （未使用）
    /// </summary>
    /// <param name="_sec">
    /// 表示秒数
    /// </param>
    public IEnumerator AnimChangeTexUV(float _sec)
    {
        // Waits for the inner coroutine; the caller must start or yield this enumerator itself for
        // it to run.
        yield return StartCoroutine(AnimChangeTexUV_Coroutine(_sec));
    }

    /// <summary>
    /// A zero time makes every vertex transparent black at once. Otherwise nIndex walks from the
    /// last color index down to 0 over _sec, clearing color and shifting U at each step; e.g. 8
    /// colors halfway through gives nIndex 8 - 4 = 4.
    /// </summary>
    private IEnumerator AnimChangeTexUV_Coroutine(float _sec)
    {
        if (_sec == 0.0f)
        {
            Vcolor = new Color32(0, 0, 0, 0);
            yield break;
        }

        Mesh mesh = GetMesh;
        if (!mesh || mesh.colors == null)
            yield break;

        m_is_animation = true;

        float time = 0.0f;
        int nIndex = mesh.colors.Length - 1;
        while (time < _sec)
        {
            time += Time.deltaTime;

            float late = time / _sec;

            int old_index = nIndex;

            nIndex = (int)(mesh.colors.Length - mesh.colors.Length * late);

            // 経過の最大値で頂点を消していく
            Color32 color = new Color32(0, 0, 0, 0);

            // The loop includes both ends, so the boundary index from the last frame is handled
            // again. Each nCnt is passed with _dual_one_set true, so it is scaled as a point
            // index.
            for (int nCnt = old_index; nCnt >= nIndex; --nCnt)
            {
                ChangeVertexColor(color, (uint)nCnt, (uint)(nCnt + 1), true);
                ExChangeVertexUV((uint)nCnt, (uint)(nCnt + 1), true);
            }

            // Clamped only after the loop, so the next frame starts no lower than 0.
            if (nIndex < 0)
                nIndex = 0;

            yield return null;
        }

        m_is_animation = false;
    }

    // Type
    private enum Type : int
    {
        /// <summary>
        /// A plain ribbon: two vertices per point, so point indices scale by 2.
        /// </summary>
        Line = 0,
        /// <summary>
        /// Two crossed boards: four vertices per point, so point indices scale by 4.
        /// </summary>
        CrossLine = 1,
    }

    /// <summary>
    /// This is set by the static factory and by CreateLine, so index scaling uses 2 for a plain
    /// line and 4 for a crossed one.
    /// </summary>
    Type m_type;

    // 直接アニメーション
    private bool m_is_animation = false;

    // 共有バッファ
    Color32[] m_vcolors = null;
}
