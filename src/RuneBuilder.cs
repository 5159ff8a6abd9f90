/*
 * Builds a placeable stone stele piece entirely in code. Build starts from an empty prefab and
 * strips its default renderer and colliders. It then adds generated base and stele meshes, a
 * glowing rune quad, a point light, one box collider and the piece, network and damage components.
 * Materials and sounds come from the first suitable prefab in Jotunn's prefab cache, with
 * fallbacks when none matches. The rune texture and menu icon are drawn pixel by pixel from
 * polygons tested with Inside, and both are cached in static fields. Icon samples RuneTexture, so
 * one piece of rune artwork serves both.
 */
using UnityEngine;
using Jotunn.Managers;

namespace GarsaVik.EffortlessStorage {

  internal static class RuneBuilder {
    /// <summary>
    /// Filled on the first RuneTexture call and returned by every later one; _icon works the same
    /// way for Icon.
    /// </summary>
    private static Texture2D _runeTex;
    private static Sprite _icon;

    /// <summary>
    /// Each call yields a new prefab with its own meshes and light, but the rune texture and icon
    /// sprite are shared by all of them.
    /// </summary>
    internal static GameObject Build(string name) {
      GameObject go = PrefabManager.Instance.CreateEmptyPrefab(name, false);

      // The empty prefab's own renderer, filter and colliders are removed so that only the child
      // meshes below draw and only the BoxCollider added later is hit.
      MeshRenderer rootMr = go.GetComponent<MeshRenderer>();
      if (rootMr) UnityEngine.Object.DestroyImmediate(rootMr);
      MeshFilter rootMf = go.GetComponent<MeshFilter>();
      if (rootMf) UnityEngine.Object.DestroyImmediate(rootMf);
      foreach (var c in go.GetComponents<Collider>()) UnityEngine.Object.DestroyImmediate(c);

      // NameToLayer gives -1 when no such layer exists; the prefab then keeps its layer, and
      // SetLayer at the end also does nothing.
      int pieceLayer = LayerMask.NameToLayer("piece");
      if (pieceLayer >= 0) go.layer = pieceLayer;

      Material stone = StoneMaterial();
      // The base is a seven-sided frustum 0.24 tall, radius 0.72 at the ground narrowing to 0.62.
      // The stele starts at y 0.2, so it overlaps the base by 0.04.
      AddMesh(go, "Base", Prism(7, 0.72f, 0.62f, 0.24f), stone, Vector3.zero);
      AddMesh(go, "Stele", Stele(0.9f, 1.75f, 0.32f), stone, new Vector3(0f, 0.2f, 0f));
      // Logs each renderer's material and whether its shader is supported, so a pink or invisible
      // mesh can be traced in the log.
      foreach (var mr in go.GetComponentsInChildren<MeshRenderer>(true))
        Plugin.Log($"Effortless Storage: {mr.name} uses {mr.sharedMaterial?.name} ({mr.sharedMaterial?.shader?.name}, supported {mr.sharedMaterial?.shader?.isSupported})");

      GameObject runeobj = new GameObject("Rune");
      runeobj.transform.SetParent(go.transform, false);
      // The stele's front face lies at z 0.16, half its 0.32 depth, so the quad floats 0.03 in
      // front of the stone. It spans y 0.78 to 1.46.
      runeobj.transform.localPosition = new Vector3(0f, 1.12f, 0.19f);
      runeobj.AddComponent<MeshFilter>().sharedMesh = Quad(0.34f, 0.68f);
      MeshRenderer rmr = runeobj.AddComponent<MeshRenderer>();
      rmr.sharedMaterial = RuneMaterial();
      rmr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

      GameObject lightobj = new GameObject("Light");
      lightobj.transform.SetParent(go.transform, false);
      // The light sits about half a metre in front of the face, near rune height, tinted blue and
      // without shadows.
      lightobj.transform.localPosition = new Vector3(0f, 1.15f, 0.7f);
      Light light = lightobj.AddComponent<Light>();
      light.type = LightType.Point;
      light.color = new Color(0.5f, 0.72f, 1f);
      light.range = 3f;
      light.intensity = 0.6f;
      light.shadows = LightShadows.None;

      // Covers y 0 to 2, 0.95 wide and 0.4 deep. That encloses the stele (y 0.2 to 1.95, 0.9 wide,
      // 0.32 deep) but not the 1.44-wide base.
      BoxCollider col = go.AddComponent<BoxCollider>();
      col.center = new Vector3(0f, 1f, 0f);
      col.size = new Vector3(0.95f, 2f, 0.4f);

      (go.GetComponent<ZNetView>() ?? go.AddComponent<ZNetView>()).m_persistent = true;
      Piece piece = go.GetComponent<Piece>() ?? go.AddComponent<Piece>();
      piece.m_name = "$evdavio_depositrune";
      piece.m_description = "$evdavio_depositrune_desc";
      piece.m_icon = Icon();
      piece.m_groundPiece = false;

      WearNTear wnt = go.AddComponent<WearNTear>();
      wnt.m_health = 600f;
      wnt.m_materialType = WearNTear.MaterialType.Stone;
      wnt.m_noRoofWear = false;
      wnt.m_noSupportWear = false;
      // The stele has no separate wear-state models, so these references are cleared.
      wnt.m_new = null; wnt.m_worn = null; wnt.m_broken = null;
      // Must follow AddComponent<WearNTear>, since it writes into wnt.
      CopyStoneEffects(piece, wnt);

      go.AddComponent<DepositRune>();
      // The children created above start on the default layer; this recursive pass moves them onto
      // the piece layer with the root.
      SetLayer(go, pieceLayer);
      return go;
    }

    // the place sound goes on the piece, the hit, destroy and switch
    // effects are WearNTear effects, taken from the first vanilla stone
    // piece found
    private static readonly string[] StoneSource = {
      "stone_wall_1x1", "stone_wall_2x1", "stone_pillar", "stone_floor_2x2"
    };

    /// <summary>
    /// Stops at the first name whose prefab has both Piece and WearNTear. If none qualifies, the
    /// effect fields keep their component defaults and only a warning is logged.
    /// </summary>
    private static void CopyStoneEffects(Piece piece, WearNTear wnt) {
      foreach (string srcname in StoneSource) {
        GameObject src = Jotunn.Managers.PrefabManager.Cache
            .GetPrefab<GameObject>(srcname);
        if (src == null) continue;
        Piece sp = src.GetComponent<Piece>();
        WearNTear sw = src.GetComponent<WearNTear>();
        if (sp == null || sw == null) continue;
        piece.m_placeEffect = sp.m_placeEffect;
        wnt.m_hitEffect = sw.m_hitEffect;
        wnt.m_destroyedEffect = sw.m_destroyedEffect;
        wnt.m_switchEffect = sw.m_switchEffect;
        Plugin.Log("Effortless Storage: build/hit/destroy sounds from " +
                   srcname);
        return;
      }
      Plugin.Warn("Effortless Storage: no stone piece found for sounds");
    }

    /// <summary>
    /// Depth-first over every descendant. A negative layer, meaning the name was not found, leaves
    /// the whole hierarchy unchanged.
    /// </summary>
    private static void SetLayer(GameObject go, int layer) {
      if (layer < 0) return;
      go.layer = layer;
      foreach (Transform c in go.transform) SetLayer(c.gameObject, layer);
    }

    /// <summary>
    /// Creates a child at a local offset; the material is assigned as a shared material, so every
    /// part passes the same instance.
    /// </summary>
    private static void AddMesh(GameObject parent, string name, Mesh mesh,
        Material mat, Vector3 pos) {
      GameObject go = new GameObject(name);
      go.transform.SetParent(parent.transform, false);
      go.transform.localPosition = pos;
      go.AddComponent<MeshFilter>().sharedMesh = mesh;
      go.AddComponent<MeshRenderer>().sharedMaterial = mat;
    }

    // the stone surface is taken from the first rock or stone piece with
    // a usable material; if there is none, Custom/Piece, and if even that
    // is missing, the simple Standard shader
    private static Material StoneMaterial() {
      // Natural rocks are tried before built stone pieces, and the first usable material wins.
      string[] source = {
        "Rock_3", "Rock_4", "Rock_7",
        "rock4_forest", "rock4_coast", "rock2_heath", "rock3_mountain",
        "rock1_mountain", "stone_wall_1x1", "stone_wall_2x1", "stone_pillar",
        "stone_floor_2x2"
      };
      foreach (string srcname in source) {
        GameObject src = Jotunn.Managers.PrefabManager.Cache
            .GetPrefab<GameObject>(srcname);
        if (src == null) {
          Plugin.Log("Effortless Storage: no prefab " + srcname);
          continue;
        }
        // Inactive children are searched too (the true argument), so a prefab whose visible mesh
        // starts disabled still counts.
        foreach (MeshRenderer mr in src.GetComponentsInChildren<MeshRenderer>(true)) {
          Material m = mr.sharedMaterial;
          // Skips missing materials and shaders the current graphics device cannot run.
          if (m == null || m.shader == null || !m.shader.isSupported) continue;
          // shadow materials are skipped
          if (m.name.IndexOf("shadow", System.StringComparison.OrdinalIgnoreCase) >= 0)
            continue;
          Plugin.Log("Effortless Storage: stone material " + m.name + " (" +
                     m.shader.name + ") from " + srcname + "/" + mr.name);
          return m;
        }
        Plugin.Log("Effortless Storage: " + srcname + " has no usable material");
      }
      Plugin.Warn("Effortless Storage: stone material not found, " +
                  "using a plain one");
      // Fallback chain: the game's piece shader, then Standard, tinted a flat grey.
      Shader sh = Shader.Find("Custom/Piece");
      if (sh == null || !sh.isSupported) sh = Shader.Find("Standard");
      Material mat = new Material(sh);
      mat.color = new Color(0.55f, 0.53f, 0.5f);
      return mat;
    }

    internal static Shader FxShader() {
      return FindShader();
    }

    /// <summary>
    /// Returns the first shader that Shader.Find locates, in list order.
    /// </summary>
    private static Shader FindShader() {
      string[] names = {
        "Sprites/Default", "Unlit/Transparent",
        "Legacy Shaders/Particles/Alpha Blended", "Particles/Standard Unlit",
        "Standard"
      };
      foreach (string name in names) {
        Shader sh = Shader.Find(name);
        if (sh != null) return sh;
      }
      return Shader.Find("Standard");
    }

    private static Material RuneMaterial() {
      Material m = new Material(FindShader());
      m.mainTexture = RuneTexture();
      m.color = Color.white * 0.85f;
      // 3000 is Unity's Transparent queue, so the rune draws after the opaque stone and its alpha
      // blends over it.
      m.renderQueue = 3000;
      return m;
    }

    /// <summary>
    /// Draws a 128x256 image once. A pixel is opaque when it lies inside crown but outside both
    /// hole polygons; the coordinates are in image space with y growing downward.
    /// </summary>
    internal static Texture2D RuneTexture() {
      if (_runeTex != null) return _runeTex;
      Vector2[] crown = { V(64f, 10f), V(118f, 80f), V(74f, 128f), V(118f, 176f),
                          V(64f, 246f), V(10f, 176f), V(54f, 128f), V(10f, 80f) };
      Vector2[] holeTop = { V(64f, 44f), V(96f, 84f), V(64f, 118f), V(32f, 84f) };
      Vector2[] holeBottom = { V(64f, 138f), V(96f, 172f), V(64f, 212f), V(32f, 172f) };
      Color pink = new Color(1f, 0.37f, 0.64f);
      Color cyan = new Color(0.30f, 0.85f, 1f);
      const int W = 128, H = 256;
      Texture2D tex = new Texture2D(W, H, TextureFormat.RGBA32, false);
      // Clamp stops bilinear sampling at the borders, as Icon does, from wrapping around to the
      // opposite edge.
      tex.wrapMode = TextureWrapMode.Clamp;
      Color[] pix = new Color[W * H];
      for (int yy = 0; yy < H; yy++) {
        for (int x = 0; x < W; x++) {
          // SetPixels fills from the bottom row, so y is flipped to let the polygon coordinates
          // read like an image, with y growing downward; the +0.5 samples pixel centres.
          Vector2 p = new Vector2(x + 0.5f, H - yy - 0.5f);
          bool inStroke = Inside(p, crown) && !Inside(p, holeTop) &&
                          !Inside(p, holeBottom);
          // The gradient runs pink at the top to cyan at the bottom; pixels outside the stroke
          // keep the gradient colour with zero alpha so bilinear filtering at the edge does not
          // bleed dark fringes.
          Color vg = Color.Lerp(pink, cyan, p.y / H);
          // Example: the first row written, yy 0, is the image's bottom, with p.y 255.5 and almost
          // pure cyan. The last row, yy 255, has p.y 0.5 and is nearly pink.
          pix[yy * W + x] = inStroke ? vg : new Color(vg.r, vg.g, vg.b, 0f);
        }
      }
      tex.SetPixels(pix);
      tex.Apply();
      _runeTex = tex;
      return tex;
    }

    /// <summary>
    /// Paints a 128x128 sprite in layers: a darker strip (hole), then the noisy grey shape (outer),
    /// then the rune on top. Each later layer overwrites earlier ones where they overlap.
    /// </summary>
    internal static Sprite Icon() {
      if (_icon != null) return _icon;
      Vector2[] outer = { V(24f, 110f), V(24f, 38f), V(30f, 24f), V(40f, 14f),
                          V(88f, 14f), V(98f, 24f), V(104f, 38f), V(104f, 110f) };
      Vector2[] hole = { V(14f, 110f), V(114f, 110f), V(108f, 124f), V(20f, 124f) };
      Texture2D rune = RuneTexture();
      Texture2D tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
      Color[] pix = new Color[128 * 128];
      for (int y = 0; y < 128; y++) {
        for (int x = 0; x < 128; x++) {
          Vector2 p = new Vector2(x + 0.5f, 128 - y - 0.5f);
          Color c = new Color(0f, 0f, 0f, 0f);
          if (Inside(p, hole)) c = new Color(0.42f, 0.4f, 0.37f);
          if (Inside(p, outer))
            c = new Color(0.58f, 0.56f, 0.52f) *
                (0.9f + 0.1f * Mathf.PerlinNoise(x * 0.15f, y * 0.15f));
          // Maps a 44x88 window at x 42, y 20 onto the rune texture. Example: pixel centre (64,
          // 64) gives u = 22/44 = 0.5 and v = 44/88 = 0.5. v is flipped because texture sampling
          // counts from the bottom while p.y counts from the top.
          float u = (p.x - 42f) / 44f, v = (p.y - 20f) / 88f;
          if (u >= 0f && u < 1f && v >= 0f && v < 1f) {
            Color rc = rune.GetPixelBilinear(u, 1f - v);
            // The 0.5 cut keeps only solid stroke pixels. Partly transparent samples at the rune's
            // edges leave the stone showing.
            if (rc.a > 0.5f) c = rc;
          }
          // Multiplying a colour by the noise factor also scales its alpha to 0.9–1.0; this
          // restores full opacity and makes uncovered pixels fully transparent.
          c.a = c.a > 0f ? 1f : 0f;
          pix[y * 128 + x] = c;
        }
      }
      tex.SetPixels(pix);
      tex.Apply();
      _icon = Sprite.Create(tex, new Rect(0, 0, 128, 128),
                            new Vector2(0.5f, 0.5f));
      return _icon;
    }

    private static Vector2 V(float x, float y) { return new Vector2(x, y); }

    /// <summary>
    /// Even-odd ray test: counts edges crossed by a horizontal ray to the right of p, and an odd
    /// count means inside. Horizontal edges, like the hole's at y 110 and 124, fail the first
    /// comparison, so the division never sees a zero denominator.
    /// </summary>
    private static bool Inside(Vector2 p, Vector2[] poly) {
      bool inside = false;
      for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++) {
        if ((poly[i].y > p.y) != (poly[j].y > p.y) &&
            p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) /
                  (poly[j].y - poly[i].y) + poly[i].x)
          inside = !inside;
      }
      return inside;
    }

    /// <summary>
    /// Centred on the origin in the XY plane, with UVs 0 to 1 so the whole texture covers the two
    /// triangles.
    /// </summary>
    private static Mesh Quad(float w, float h) {
      Mesh m = new Mesh();
      m.vertices = new[] { new Vector3(-w / 2f, -h / 2f, 0f),
                           new Vector3(w / 2f, -h / 2f, 0f),
                           new Vector3(w / 2f,  h / 2f, 0f),
                           new Vector3(-w / 2f,  h / 2f, 0f) };
      m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0),
                     new Vector2(1, 1), new Vector2(0, 1) };
      m.triangles = new[] { 0, 1, 2, 0, 2, 3 };
      m.RecalculateNormals();
      m.RecalculateBounds();
      return m;
    }

    // n-sided frustum around the vertical axis with a fan-capped top
    private static Mesh Prism(int n, float rb, float rt, float h) {
      var v = new System.Collections.Generic.List<Vector3>();
      var uv = new System.Collections.Generic.List<Vector2>();
      var t = new System.Collections.Generic.List<int>();
      for (int i = 0; i < n; i++) {
        float a0 = i * Mathf.PI * 2f / n, a1 = (i + 1) * Mathf.PI * 2f / n;
        Vector3 b0 = new Vector3(Mathf.Cos(a0) * rb, 0f, Mathf.Sin(a0) * rb);
        Vector3 b1 = new Vector3(Mathf.Cos(a1) * rb, 0f, Mathf.Sin(a1) * rb);
        Vector3 u0 = new Vector3(Mathf.Cos(a0) * rt, h, Mathf.Sin(a0) * rt);
        Vector3 u1 = new Vector3(Mathf.Cos(a1) * rt, h, Mathf.Sin(a1) * rt);
        int b = v.Count;
        v.AddRange(new[] { b0, b1, u1, u0 });
        float w = Vector3.Distance(b0, b1);
        uv.AddRange(new[] { new Vector2(i * w, 0f), new Vector2((i + 1) * w, 0f),
                            new Vector2((i + 1) * w, h), new Vector2(i * w, h) });
        t.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
      }
      int c = v.Count;
      v.Add(new Vector3(0f, h, 0f));
      uv.Add(new Vector2(0.5f, 0.5f));
      for (int i = 0; i < n; i++) {
        float a = i * Mathf.PI * 2f / n;
        v.Add(new Vector3(Mathf.Cos(a) * rt, h, Mathf.Sin(a) * rt));
        uv.Add(new Vector2(0.5f + Mathf.Cos(a) * 0.5f,
                           0.5f + Mathf.Sin(a) * 0.5f));
      }
      for (int i = 0; i < n; i++)
        t.AddRange(new[] { c, c + 1 + (i + 1) % n, c + 1 + i });
      return Finish(v, uv, t);
    }

    /// <summary>
    /// The right half-outline starts at (hw, 0) and rises straight to 0.73h. Nine points then curve
    /// inward to 0.62hw at the top. With w 0.9 and h 1.75: straight to y 1.2775, ending at x 0.279
    /// at y 1.75. Mirroring gives a closed convex loop of 20 points, which is why each face can be
    /// a fan from its centre.
    /// </summary>
    private static Mesh Stele(float w, float h, float d) {
      float hw = w / 2f, hd = d / 2f;
      var pts = new System.Collections.Generic.List<Vector2> { new Vector2(hw, 0f) };
      for (int i = 0; i <= 8; i++) {
        float y = i / 8f, x = hw * (1f - 0.38f * y * y);
        pts.Add(new Vector2(x, h * (0.73f + 0.27f * y)));
      }
      var prof = new System.Collections.Generic.List<Vector2>(pts);
      // Mirrored in reverse order so the outline stays one continuous loop, flat across the top
      // and the bottom.
      for (int i = pts.Count - 1; i >= 0; i--)
        prof.Add(new Vector2(-pts[i].x, pts[i].y));
      Vector2[] pr = prof.ToArray();

      var v = new System.Collections.Generic.List<Vector3>();
      var uv = new System.Collections.Generic.List<Vector2>();
      var t = new System.Collections.Generic.List<int>();
      // The front (+z) and back (-z) faces share the outline. The back reverses its triangle
      // winding so it faces the opposite way.
      foreach (float sgn in new[] { 1f, -1f }) {
        int c = v.Count;
        v.Add(new Vector3(0f, h * 0.5f, sgn * hd));
        uv.Add(new Vector2(0.5f * w, 0.5f * h));
        foreach (Vector2 p in pr) {
          v.Add(new Vector3(p.x, p.y, sgn * hd));
          uv.Add(new Vector2(p.x + hw, p.y));
        }
        for (int i = 0; i < pr.Length; i++) {
          int a = c + 1 + i, b = c + 1 + (i + 1) % pr.Length;
          if (sgn > 0f) t.AddRange(new[] { c, a, b });
          else t.AddRange(new[] { c, b, a });
        }
      }
      // One quad per outline edge, including the flat top and bottom edges closed by the modulo. u
      // accumulates perimeter length so the texture runs continuously around the sides.
      float acc = 0f;
      for (int i = 0; i < pr.Length; i++) {
        Vector2 p = pr[i], q = pr[(i + 1) % pr.Length];
        int b = v.Count;
        v.AddRange(new[] { new Vector3(p.x, p.y, hd), new Vector3(q.x, q.y, hd),
                           new Vector3(q.x, q.y, -hd), new Vector3(p.x, p.y, -hd) });
        float e = Vector2.Distance(p, q);
        uv.AddRange(new[] { new Vector2(acc, 0f), new Vector2(acc + e, 0f),
                            new Vector2(acc + e, d), new Vector2(acc, d) });
        acc += e;
        t.AddRange(new[] { b, b + 2, b + 1, b, b + 3, b + 2 });
      }
      return Finish(v, uv, t);
    }

    /// <summary>
    /// Every vertex gets a white vertex colour. Tangents are recalculated after normals because
    /// Unity derives them from the normals and UVs.
    /// </summary>
    private static Mesh Finish(System.Collections.Generic.List<Vector3> v,
        System.Collections.Generic.List<Vector2> uv,
        System.Collections.Generic.List<int> t) {
      Mesh m = new Mesh();
      m.SetVertices(v);
      m.SetUVs(0, uv);
      m.SetTriangles(t, 0);
      Color[] vc = new Color[v.Count];
      for (int i = 0; i < vc.Length; i++) vc[i] = Color.white;
      m.colors = vc;
      m.RecalculateNormals();
      m.RecalculateTangents();
      m.RecalculateBounds();
      return m;
    }
  }
}
