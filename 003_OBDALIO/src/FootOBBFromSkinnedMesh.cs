/*
 * Each frame, including in edit mode, finds the Animator and skinned meshes under `target` and
 * bakes every mesh's current pose into world space. It then keeps the vertices weighted to each
 * foot's foot and toe bones that sit at or below toe level along the knee-to-foot direction, and
 * pools them across renderers per foot. Each foot's pool is fitted with a sole plane by principal
 * component analysis and cropped to points near that plane. An oriented box is then built whose up
 * axis is the plane normal and whose forward axis is the longer in-plane spread, turned toward the
 * toes. `Recompute` relies on `_animator` and `_skinneds` having been set by `Update`, and it
 * leaves the box results and the cropped point lists for gizmo drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteAlways]
public class FootOBBFromSkinnedMesh : MonoBehaviour
{
    /// <summary>
    /// `center` is in world space, `size` holds full edge lengths (not half-extents), and `valid`
    /// is false when there were too few points or any edge was 2e-5 or shorter.
    /// </summary>
    [Serializable] public struct OBB { public Vector3 center; public Quaternion rotation; public Vector3 size; public bool valid; }

    public GameObject target;
    /// <summary>
    /// A vertex is kept when the summed weights of its influences that belong to the foot/toe bone
    /// set reach this value; weights of 0.2 on the foot and 0.1 on the toes give 0.3 and pass the
    /// default 0.25.
    /// </summary>
    public float weightThreshold = 0.25f;
    /// <summary>
    /// When true, every skinned bone anywhere below the foot and toe transforms also counts as a
    /// foot bone.
    /// </summary>
    public bool includeDescendants = true;
    public bool drawGizmos = true, drawPoints = true;
    public float pointRadius = 0.02f;

    // Ajustes útiles
    public float soleEpsilon     = 0.005f;  // recortar vértices que quedan arriba de la punta del pie
    /// <summary>
    /// Largest distance, in world units, a point may lie from the fitted sole plane and still be
    /// used for the box.
    /// </summary>
    public float planeEpsilon    = 0.005f;  // para selección por planaridad (crop del “cilindro”)
    public float normalMaxAngleDeg = 35f;

    /// <summary>
    /// Written by `Recompute` and read by the gizmo drawing; they hold the last computed result
    /// until the next successful pass.
    /// </summary>
    public OBB leftFootOBB, rightFootOBB;

    Animator _animator;
    SkinnedMeshRenderer[] _skinneds;

    // para Gizmos (lista final usada para OBB)
    List<Vector3> _leftFootVertices, _rightFootVertices;

    /// <summary>
    /// Components are looked up again every frame, so renderers added or removed under the target
    /// are picked up without a reset; `target` falls back to this object.
    /// </summary>
    void Update()
    {
        if (target == null) target = gameObject;
        _animator   = target.GetComponentInChildren<Animator>();
        _skinneds   = target.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (_animator == null || _skinneds == null || _skinneds.Length == 0)
        {
            Debug.LogError("Animator or SkinnedMeshRenderer not found under target.");
            return;
        }

        Recompute();
    }

    /// <summary>
    /// Computes the left/right foot OBBs from the skinned meshes.
    /// </summary>
    public void Recompute()
    {
        // Only `_skinneds` is checked here, so calling this before `Update` has found an Animator
        // fails on `_animator`.
        if (_skinneds == null || _skinneds.Length == 0) return;

        var leftFoot  = _animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        var rightFoot = _animator.GetBoneTransform(HumanBodyBones.RightFoot);
        var leftToes  = _animator.GetBoneTransform(HumanBodyBones.LeftToes);
        var leftKnee  = _animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
        var rightToes = _animator.GetBoneTransform(HumanBodyBones.RightToes);
        var rightKnee = _animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);

        // “abajo” local de cada pierna (de la rodilla al pie)
        Vector3 leftDown  = (leftFoot && leftKnee)  ? (leftFoot.position  - leftKnee.position).normalized  : Vector3.down;
        Vector3 rightDown = (rightFoot && rightKnee) ? (rightFoot.position - rightKnee.position).normalized : Vector3.down;

        // Toe position falls back to the foot bone, then to the world origin, and is the reference
        // height for the vertex cut.
        Vector3 leftToePos  = leftToes  ? leftToes.position  : (leftFoot  ? leftFoot.position  : Vector3.zero);
        Vector3 rightToePos = rightToes ? rightToes.position : (rightFoot ? rightFoot.position : Vector3.zero);

        // heading local: pie -> punta del pie
        Vector3 leftHeading  = (leftToes  && leftFoot)  ? (leftToes.position  - leftFoot.position)  : Vector3.forward;
        Vector3 rightHeading = (rightToes && rightFoot) ? (rightToes.position - rightFoot.position) : Vector3.forward;

        var allLeftWorld  = new List<Vector3>();
        var allRightWorld = new List<Vector3>();

        foreach (var smr in _skinneds)
        {
            if (smr == null) continue;

            // Bakea el pose actual a mesh
            Mesh baked = new Mesh();
            // Baked vertices are in the renderer's local space with scale applied, and are moved
            // to world space below.
            smr.BakeMesh(baked, true);
            Mesh shared = smr.sharedMesh;
            // Bone weights come from the shared mesh, so indices only line up with baked vertices
            // when the counts match; otherwise the renderer is skipped and the temporary mesh is
            // freed so it does not pile up each frame.
            if (shared == null || baked.vertexCount != shared.vertexCount) { DestroyImmediate(baked); continue; }

            var wp = baked.vertices;
            Matrix4x4 ltw = smr.localToWorldMatrix;
            for (int i = 0; i < wp.Length; i++) wp[i] = ltw.MultiplyPoint3x4(wp[i]);

            var bw    = shared.boneWeights;
            // Maps transforms to positions in this renderer's `bones` array, which is what
            // `BoneWeight.boneIndex` refers to, so it must be rebuilt per renderer.
            var boneMap = BuildBoneIndexMap(smr);
            var leftSet  = BuildFootBoneIndexSet(HumanBodyBones.LeftFoot,  HumanBodyBones.LeftToes,  boneMap);
            var rightSet = BuildFootBoneIndexSet(HumanBodyBones.RightFoot, HumanBodyBones.RightToes, boneMap);

            var leftPts  = SelectPointsByBones(wp, bw, baked.triangles, leftSet,  weightThreshold, leftToePos,  leftDown,  soleEpsilon, normalMaxAngleDeg);
            var rightPts = SelectPointsByBones(wp, bw, baked.triangles, rightSet, weightThreshold, rightToePos, rightDown, soleEpsilon, normalMaxAngleDeg);
            DestroyImmediate(baked);

            if (leftPts  != null && leftPts.Count  > 0) allLeftWorld.AddRange(leftPts);
            if (rightPts != null && rightPts.Count > 0) allRightWorld.AddRange(rightPts);
        }

        // Plano sobera + inliers (crop). Luego OBB con forward hint en el plano.
        var fitLeftPts  = FitSolePlaneInliers(allLeftWorld,  planeEpsilon, out var pLeft,  out var nLeft);
        var fitRightPts = FitSolePlaneInliers(allRightWorld, planeEpsilon, out var pRight, out var nRight);

        _leftFootVertices  = fitLeftPts;
        _rightFootVertices = fitRightPts;

        leftFootOBB  = ComputeOBBConstrained(fitLeftPts,  nLeft,  leftHeading);
        rightFootOBB = ComputeOBBConstrained(fitRightPts, nRight, rightHeading);

        if (!leftFootOBB.valid)  Debug.LogWarning("Left foot OBB: not enough points across renderers.");
        if (!rightFootOBB.valid) Debug.LogWarning("Right foot OBB: not enough points across renderers.");
    }

    /// <summary>
    /// A transform listed twice in `bones` keeps its last index.
    /// </summary>
    Dictionary<Transform,int> BuildBoneIndexMap(SkinnedMeshRenderer smr)
    {
        var map = new Dictionary<Transform,int>();
        var bones = smr.bones;
        for (int i = 0; i < bones.Length; i++)
            if (bones[i] != null) map[bones[i]] = i;
        return map;
    }

    /// <summary>
    /// Toes usually lie under the foot, and the HashSet absorbs the overlap when both are
    /// collected.
    /// </summary>
    HashSet<int> BuildFootBoneIndexSet(HumanBodyBones foot, HumanBodyBones toes, Dictionary<Transform,int> boneMap)
    {
        var set = new HashSet<int>();
        var root = _animator.GetBoneTransform(foot);
        var ends = _animator.GetBoneTransform(toes);
        if (root != null)  CollectBoneIndices(root, set, boneMap);
        if (ends != null)  CollectBoneIndices(ends, set, boneMap);
        return set;
    }

    void CollectBoneIndices(Transform root, HashSet<int> set, Dictionary<Transform,int> boneMap)
    {
        if (root == null) return;
        if (boneMap.TryGetValue(root, out var idx)) set.Add(idx);
        if (!includeDescendants) return;

        // DFS por hijos que estén presentes en boneMap
        var stack = new Stack<Transform>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            foreach (Transform ch in t)
            {
                if (boneMap.TryGetValue(ch, out var ci)) set.Add(ci);
                stack.Push(ch);
            }
        }
    }

    /// <summary>
    /// Extrae vértices del foot según pesos y ademas recorta los que quedan arriba de la punta del pie
    /// antes de cualquier fit o crop.
    /// </summary>
    List<Vector3> SelectPointsByBones(Vector3[] worldPts, BoneWeight[] bw, int[] triangles, HashSet<int> boneSet, float thr,
                                      Vector3 toePos, Vector3 down, float eps, float maxAngleDeg)
    {
        // Capacity is only a guess of a quarter of the vertices.
        var pts = new List<Vector3>(worldPts.Length / 4);
        // An empty list is returned, so this renderer adds nothing for that foot; `bw` has one
        // entry per vertex because of the count check in `Recompute`.
        if (bw == null || bw.Length == 0 || triangles == null || triangles.Length < 3)
        {
            Debug.LogWarning("Mesh missing bone weights or triangles.");
            return pts;
        }

        // Normalizamos "down" una sola vez
        Vector3 dn = (down.sqrMagnitude > 1e-12f) ? down.normalized : Vector3.down;

        // Por cada VÉRTICE: pesos + distancia a la punta del pie a lo largo de "down".
        for (int v = 0; v < worldPts.Length; v++)
        {
            // Only influences whose bone is in the foot set add their weight, so the sum is the
            // share of the vertex driven by the foot.
            var w = bw[v];
            float sum = 0f;
            if (boneSet.Contains(w.boneIndex0)) sum += w.weight0;
            if (boneSet.Contains(w.boneIndex1)) sum += w.weight1;
            if (boneSet.Contains(w.boneIndex2)) sum += w.weight2;
            if (boneSet.Contains(w.boneIndex3)) sum += w.weight3;
            if (sum >= thr)
            {
                var p = worldPts[v];
                // Keeps points at or below the toe along `dn`, plus a band `eps` above it: with
                // `dn` = (0,-1,0), toe at y 0.05 and eps 0.005, a point at y 0.052 gives -0.002
                // and is kept, while y 0.06 gives -0.01 and is dropped.
                if (Vector3.Dot(p - toePos, dn) > -Mathf.Abs(eps))
                    pts.Add(p);
            }
        }

        return pts;
    }


    // ---------- Plano sobola + OBB ----------

    /// <summary>
    /// PCA global (3D) para estimar el normal del plano sobola. Luego crop por distancia corta (recorte del cilindro).
    /// </summary>
    List<Vector3> FitSolePlaneInliers(List<Vector3> points, float eps, out Vector3 planePoint, out Vector3 planeNormal)
    {
        planePoint = Vector3.zero;
        planeNormal = Vector3.up;
        // With fewer than three points no plane is fitted, and the caller gets the input back with
        // normal `Vector3.up`.
        if (points == null || points.Count < 3) return points ?? new List<Vector3>();

        // centroide
        Vector3 c = Vector3.zero;
        foreach (var p in points) c += p;
        c /= points.Count;
        planePoint = c;

        // covarianza
        float c00=0,c01=0,c02=0,c11=0,c12=0,c22=0;
        foreach (var p in points)
        {
            var r = p - c;
            c00 += r.x*r.x; c01 += r.x*r.y; c02 += r.x*r.z;
            c11 += r.y*r.y; c12 += r.y*r.z; c22 += r.z*r.z;
        }
        float inv = 1f / points.Count;
        c00*=inv; c01*=inv; c02*=inv; c11*=inv; c12*=inv; c22*=inv;

        // eigen 3×3 (power iteration + deflación) – devuelve normal (lambda mínimo)
        // e1 (principal)
        var e1 = PowerIter(c00,c01,c02,c11,c12,c22, new Vector3(1,0,0));
        float l1 = Rayleigh(e1,c00,c01,c02,c11,c12,c22);
        // e2 (secundario) en el complemento de e1
        float d00=c00 - l1*e1.x*e1.x, d01=c01 - l1*e1.x*e1.y, d02=c02 - l1*e1.x*e1.z;
        float d11=c11 - l1*e1.y*e1.y, d12=c12 - l1*e1.y*e1.z;
        float d22=c22 - l1*e1.z*e1.z;
        var e2 = PowerIter(d00,d01,d02,d11,d12,d22, new Vector3(0,1,0));
        e1.Normalize(); e2.Normalize();
        // normal = producto cruz (ortogonalidad potencialmente imperfecta → robustecer)
        var e3 = Vector3.Cross(e1,e2);
        // When the deflated matrix is near zero, iteration can return a vector parallel to e1,
        // leaving a zero cross product, so a perpendicular from `Ortho` is used instead.
        if (e3.sqrMagnitude < 1e-8f) { e2 = Ortho(e1); e3 = Vector3.Cross(e1,e2); }
        e3.Normalize();
        e2 = Vector3.Cross(e3,e1).normalized; // asegurar ortogonalidad
        planeNormal = e3;

        // crop: inliers cercanos al plano (|pj - c| · n| <= eps)
        float epsAbs = Mathf.Abs(eps);
        var list = new List<Vector3>(points.Count);
        foreach (var p in points)
        {
            float d = Mathf.Abs(Vector3.Dot(p - c, planeNormal));
            if (d <= epsAbs) list.Add(p);
        }
        // Fewer than four inliers would make the box invalid, so the uncropped points are used
        // instead.
        if (list.Count < 4) return points; // fallback
        return list;
    }

    /// <summary>
    /// OBB constrained: Y = normal, Z (forward) fijo por heading en el plano; X = lateral.
    /// </summary>
    OBB ComputeOBBConstrained(List<Vector3> points, Vector3 planeNormal, Vector3 forwardHint)
    {
        OBB obb = new OBB { valid = false };
        // Four points are the minimum for a box; fewer leave `valid` false and every other field
        // at its default.
        if (points == null || points.Count < 4) return obb;

        // Centro geométrico (aprox)
        Vector3 c = Vector3.zero;
        foreach (var p in points) c += p;
        c /= points.Count;

        Vector3 n = planeNormal.sqrMagnitude > 1e-12f ? planeNormal.normalized : Vector3.up;

        // Covarianza para estimar "forward" (proyección ortogonal a n)
        float c00=0,c01=0,c02=0,c11=0,c12=0,c22=0;
        foreach (var p in points)
        {
            var r = p - c;
            c00 += r.x*r.x; c01 += r.x*r.y; c02 += r.x*r.z;
            c11 += r.y*r.y; c12 += r.y*r.z; c22 += r.z*r.z;
        }
        float inv = 1f/Mathf.Max(1,points.Count);
        c00*=inv; c01*=inv; c02*=inv; c11*=inv; c12*=inv; c22*=inv;

        // Para estimar foward, primero capturo el mayor eigenvector y lo proyecto al plano y normalizo
        var v1 = PowerIter(c00,c01,c02,c11,c12,c22, new Vector3(1,0,0));
        var fwdA = v1 - Vector3.Dot(v1, n) * n;
        if (fwdA.sqrMagnitude < 1e-10f) fwdA = Ortho(n);
        else fwdA.Normalize();

        // Forzar direccion delantera a alinear con el hint (heading local)
        Vector3 h = forwardHint - Vector3.Dot(forwardHint, n) * n;
        // Eigenvector sign is arbitrary, so forward is flipped to agree with the knee-less heading
        // once projected into the plane.
        if (h.sqrMagnitude > 1e-10f && Vector3.Dot(fwdA, h) < 0f) fwdA = -fwdA;

        // Lado izquierdo derecho (X) = cross(n, fwd).
        var right = Vector3.Cross(n, fwdA).normalized;

        // Proyección de min/max en cada eje estable
        float minX= float.PositiveInfinity, maxX= float.NegativeInfinity;
        float minY= float.PositiveInfinity, maxY= float.NegativeInfinity;
        float minZ= float.PositiveInfinity, maxZ= float.NegativeInfinity;

        foreach (var p in points)
        {
            var d = p - c;
            float lx = Vector3.Dot(d, right); // out del pie (lateral)
            float ly = Vector3.Dot(d, n);     // normal
            float lz = Vector3.Dot(d, fwdA);  // forward
            if (lx < minX) minX = lx; if (lx > maxX) maxX = lx;
            if (ly < minY) minY = ly; if (ly > maxY) maxY = ly;
            if (lz < minZ) minZ = lz; if (lz > maxZ) maxZ = lz;
        }

        // Si el eje lateral es mayor, pasa a ser forward
        float sizeLat = maxX - minX;
        float sizeFwd = (maxZ - minZ);
        if (sizeLat > sizeFwd)
        {
            // cambiar forward por derecha
            fwdA = right;
            right = Vector3.Cross(n, fwdA).normalized;
            // recomputar extents 
            minX = float.PositiveInfinity; maxX = float.NegativeInfinity;
            minY = float.PositiveInfinity; maxY = float.NegativeInfinity;
            minZ = float.PositiveInfinity; maxZ = float.NegativeInfinity;

            foreach (var p in points)
            {
                var d = p - c;
                float lx = Vector3.Dot(d, right);
                float ly = Vector3.Dot(d, n);
                float lz = Vector3.Dot(d, fwdA);
                if (lx < minX) minX = lx; if (lx > maxX) maxX = lx;
                if (ly < minY) minY = ly; if (ly > maxY) maxY = ly;
                if (lz < minZ) minZ = lz; if (lz > maxZ) maxZ = lz;
            }
        }

        // Si forwardHint apunta “atrás”, invertimos forward
        if (h.sqrMagnitude > 1e-10f && Vector3.Dot(fwdA, h) < 0f)
        {
            fwdA = -fwdA;
            right = Vector3.Cross(n, fwdA).normalized;
            float t = minX; minX = -maxX; maxX = -t;
            t = minZ; minZ = -maxZ; maxZ = -t;
        }

        // Extents + centro en frame local {right, n, fwdA}
        Vector3 ext = new Vector3((maxX - minX)*0.5f, (maxY - minY)*0.5f, (maxZ - minZ)*0.5f);
        Vector3 localCenter = new Vector3((maxX + minX)*0.5f, (maxY + minY)*0.5f, (maxZ + minZ)*0.5f);
        Vector3 worldCenter = c + right*localCenter.x + n*localCenter.y + fwdA*localCenter.z;

        // Rotación: columnas = right, n, fwd
        Quaternion rot = (fwdA == Vector3.zero) ? Quaternion.identity : Quaternion.LookRotation(fwdA, n);

        obb.center   = worldCenter;
        obb.rotation = rot;
        obb.size     = ext*2f;
        // Points lying exactly in one plane give zero thickness along n and therefore an invalid
        // box.
        obb.valid    = ext.x > 1e-5f && ext.y > 1e-5f && ext.z > 1e-5f;
        return obb;
    }

    // Helpers numéricos

    Vector3 PowerIter(float c00, float c01, float c02, float c11, float c12, float c22, Vector3 init)
    {
        Vector3 v = (init.sqrMagnitude > 1e-12f) ? init.normalized : new Vector3(1,0,0);
        for (int it = 0; it < 24; it++)
        {
            Vector3 nv = new Vector3(
                c00*v.x + c01*v.y + c02*v.z,
                c01*v.x + c11*v.y + c12*v.z,
                c02*v.x + c12*v.y + c22*v.z
            );
            float m = nv.magnitude;
            if (m < 1e-12f) break;
            v = nv / m;
        }
        return v.normalized;
    }

    /// <summary>
    /// vᵀAv; for the unit vectors `PowerIter` returns, this is the eigenvalue estimate used for
    /// deflation.
    /// </summary>
    float Rayleigh(Vector3 v, float c00, float c01, float c02, float c11, float c12, float c22)
    {
        Vector3 Av = new Vector3(
            c00*v.x + c01*v.y + c02*v.z,
            c01*v.x + c11*v.y + c12*v.z,
            c02*v.x + c12*v.y + c22*v.z
        );
        return Vector3.Dot(v, Av);
    }

    /// <summary>
    /// Both candidates have zero dot product with n; the branch picks the one whose components
    /// avoid collapsing to zero, for example n = (0,0,1) gives (0,-1,0).
    /// </summary>
    Vector3 Ortho(Vector3 n)
    {
        return (Mathf.Abs(n.x) > Mathf.Abs(n.z)) ? new Vector3(-n.y, n.x, 0f).normalized
                                                 : new Vector3(0f, -n.z, n.y).normalized;
    }

    // Gizmos
    void OnDrawGizmosSelected()
    {
        if (drawGizmos)
        {
            DrawOBB(leftFootOBB,  Color.green);
            DrawOBB(rightFootOBB, Color.cyan);
        }
        if (drawPoints)
        {
            DrawPoints(_leftFootVertices,  Color.green);
            DrawPoints(_rightFootVertices, Color.cyan);
        }
    }

    void DrawOBB(OBB obb, Color c)
    {
        if (!obb.valid) return;
        Gizmos.color = c;
        Matrix4x4 old = Gizmos.matrix;
        // Scaling by `size` turns the unit wire cube into the full box at its centre and rotation;
        // the previous matrix is restored afterwards so later gizmos are unaffected.
        Gizmos.matrix = Matrix4x4.TRS(obb.center, obb.rotation, obb.size);
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        Gizmos.matrix = old;
    }

    void DrawPoints(IEnumerable<Vector3> points, Color color)
    {
        if (points == null) return;
        Gizmos.color = color;
        // Draws every point kept after the plane crop, or every point passed to the plane fit when
        // too few points were near the plane.
        foreach (var p in points) Gizmos.DrawWireSphere(p, pointRadius);
    }
}
