/*
 * Generates textures and materials in code and keeps every one it creates in a shared list, so
 * Free can destroy them all together. Pixel values come from Hash, which TNoise smooths into
 * tiling value noise and Fbm stacks into octaves. Tex, Grad, Noise and TexN turn such per-pixel
 * functions into mipmapped textures. Make and Glow use the first listed shader that exists and
 * otherwise fall back to the material saved by CaptureFallback, so CaptureFallback should run
 * after a scene loads and before materials are built. Bump attaches the normal map that TexN
 * returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Texture/material helpers. Everything created here is tracked and destroyed by Free().</summary>
public static class MatsGoBrr
{
    private static Material fallback;
    /// <summary>
    /// Every texture and material created here; Free destroys and empties it, so nothing handed out
    /// may be used after Free.
    /// </summary>
    private static readonly List<UnityEngine.Object> owned=new List<UnityEngine.Object>();

    /// <summary>Remembers the first usable material of a loaded scene, used by Make when no built-in shader is found.</summary>
    public static void CaptureFallback(Scene scene)
    {
        // Cleared first so a material from an earlier, unloaded scene is never reused; it stays
        // null if no renderer qualifies.
        fallback=null;
        if(!scene.IsValid() || !scene.isLoaded) return;
        // Inactive renderers are searched too (the true argument); the first one with both a
        // material and a shader wins.
        foreach(var root in scene.GetRootGameObjects())
            foreach(var r in root.GetComponentsInChildren<Renderer>(true))
                if(r!=null && r.sharedMaterial!=null && r.sharedMaterial.shader!=null) { fallback=r.sharedMaterial; return; }
    }

    public static Texture2D Tex(int w,int h,Func<int,int,Color> f)
    {
        var t=new Texture2D(w,h,TextureFormat.RGBA32,true);
        var p=new Color[w*h];
        for (int y=0;y<h;y++) for (int x=0;x<w;x++) p[y*w+x]=f(x,y);
        t.SetPixels(p);
        t.wrapMode=TextureWrapMode.Repeat; t.filterMode=FilterMode.Trilinear; t.anisoLevel=9; t.Apply(true);
        owned.Add(t);
        return t;
    }

    /// <summary>A vertical gradient as a 4x32 column texture.</summary>
    public static Texture2D Grad(Color bottom,Color top)
    {
        var t=Tex(4,32,(x,y)=>{
            // y/31 runs from 0 at the bottom row to 1 at row 31.
            Color c=Color.Lerp(bottom,top,y/31f);
            float n=(Hash(x,y)-.5f)*.05f;  // ±2.5% per pixel: kills banding
            return new Color(c.r+n,c.g+n,c.b+n,1);
        });
        // Clamp keeps the top row from blending into the bottom one when sampled near the edge.
        t.wrapMode=TextureWrapMode.Clamp;
        return t;
    }

    /// <summary>
    /// Each pixel is 1-amp*Hash, so amp 0.2 gives greys between 0.8 and 1.
    /// </summary>
    public static Texture2D Noise(int n,float amp)  // square grey grain texture
        => Tex(n,n,(x,y)=>{ float v=1f-amp*Hash(x,y); return new Color(v,v,v,1); });

    /// <summary>A material on the first built-in shader that exists; otherwise a copy of the captured scene material,
    /// otherwise a copy of a primitive's default material.</summary>
    public static Material Make(Color c,float metallic=0f,float smooth=0.1f,Texture tex=null,bool emissive=false)
    {
        Material m=null;
        foreach(var nm in new[]{"Standard","Legacy Shaders/Diffuse","Diffuse","Unlit/Color"})
        { var s=Shader.Find(nm); if(s!=null){m=new Material(s);break;} }
        if(m==null && fallback!=null) m=new Material(fallback);   // a live scene material's shader
        if(m==null)
        { var pr=GameObject.CreatePrimitive(PrimitiveType.Cube);
          m=new Material(pr.GetComponent<Renderer>().sharedMaterial);
          // The temporary cube exists only to lend its material and is destroyed at once.
          UnityEngine.Object.DestroyImmediate(pr); }
        // Both colour property names are tried so the tint works whichever shader was picked.
        if(m.HasProperty("_Color")) m.SetColor("_Color",c);
        if(m.HasProperty("_BaseColor")) m.SetColor("_BaseColor",c);
        if(m.HasProperty("_Metallic")) m.SetFloat("_Metallic",metallic);
        if(m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness",smooth);
        if(m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness",smooth);
        m.mainTexture=tex;
        if(emissive && m.HasProperty("_EmissionColor")) { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor",c*1.4f); }
        owned.Add(m);
        return m;
    }

    private static void SetCol(Material m,Color c)
    {
        if(m.HasProperty("_Color")) m.SetColor("_Color",c);
        if(m.HasProperty("_BaseColor")) m.SetColor("_BaseColor",c);
        if(m.HasProperty("_TintColor")) m.SetColor("_TintColor",c);
    }

    /// <summary>A glowing material: an unlit shader if one exists, else a dim lit material with realtime emission scaled by k.</summary>
    public static Material Glow(Color c,float k)
    {
        foreach(var nm in new[]{"Unlit/Color","Sprites/Default","Legacy Shaders/Particles/Additive"})
        { var s=Shader.Find(nm); if(s==null) continue; var g=new Material(s); SetCol(g,c); owned.Add(g); return g; }
        // Fallback path: for example c=(1,0.8,0.4) gives a base of (0.25,0.2,0.1), while the
        // emission carries c*k.
        var m=Make(new Color(c.r*.25f,c.g*.25f,c.b*.25f,1),0f,.1f,null,false);
        if(m.HasProperty("_EmissionColor")) { m.EnableKeyword("_EMISSION"); m.globalIlluminationFlags=MaterialGlobalIlluminationFlags.RealtimeEmissive; m.SetColor("_EmissionColor",c*k); }
        return m;
    }

    public static float Hash(int x,int y)
    {
        // Mixes x and y with multiplies, xors and shifts, then keeps the low 24 bits and divides
        // by 2^24, giving a value in [0,1).
        uint h=(uint)(x*73856093 ^ y*19349663 ^ -1640531527); h^= h>>15; h*=0x2C1B3C6Du; h^= h>>12; return (h&0xFFFFFF)/16777216f;
    }

    public static float TNoise(float x,float y,int px,int py)
    {
        int ix=Mathf.FloorToInt(x),iy=Mathf.FloorToInt(y); float fx=x-ix,fy=y-iy;
        // Smoothstep on the fractions removes visible creases at cell borders.
        fx=fx*fx*(3-2*fx); fy=fy*fy*(3-2*fy);
        // Cells wrap with periods px and py so the noise tiles; the double modulo handles
        // negatives, e.g. ix=-1, px=4 gives (-1+4)%4=3. px and py must be positive.
        int x0=((ix%px)+px)%px,x1=(x0+1)%px,y0=((iy%py)+py)%py,y1=(y0+1)%py;
        float a=Hash(x0,y0),b=Hash(x1,y0),c=Hash(x0,y1),d=Hash(x1,y1);
        return Mathf.Lerp(Mathf.Lerp(a,b,fx),Mathf.Lerp(c,d,fx),fy);
    }

    public static float Fbm(float u,float v,int cells)
    {
        float s=0,amp=.5f,tot=0; int px=cells;
        // Four octaves, each with twice the cells and half the weight: cells=4 gives periods 4, 8,
        // 16 and 32 with weights summing to 0.9375, and dividing by that keeps the result in
        // [0,1).
        for (int i=0;i<4;i++) { s+=TNoise(u*px,v*px,px,px)*amp; tot+=amp; amp*=.5f; px*=2; }
        return s/tot;
    }

    /// <summary>Builds an albedo texture and a matching tangent-space normal map from its luminance gradient.
    /// Returns the albedo; the normal map is written to <paramref name="normal"/> and is assigned with Bump.</summary>
    public static Texture2D TexN(int w,int h,Func<int,int,Color> f,float strength,out Texture2D normal)
    {
        var px=new Color[w*h]; var lum=new float[w*h];
        // Luminance uses 0.3/0.59/0.11 weights and feeds only the normal map.
        for(int y=0;y<h;y++) for(int x=0;x<w;x++){ var c=f(x,y); px[y*w+x]=c; lum[y*w+x]=c.r*.3f+c.g*.59f+c.b*.11f; }
        var t=new Texture2D(w,h,TextureFormat.RGBA32,true); t.SetPixels(px); t.wrapMode=TextureWrapMode.Repeat; t.filterMode=FilterMode.Trilinear; t.anisoLevel=8; t.Apply(true);
        owned.Add(t);
        // wrapped central-difference gradient -> tangent normal
        var nc=new Color[w*h];
        for(int y=0;y<h;y++) for(int x=0;x<w;x++){
            // Neighbours wrap across the edges (x=0 reads x=w-1) so the normal map tiles like the
            // albedo.
            float dx=lum[y*w+((x+w-1)%w)]-lum[y*w+((x+1)%w)];
            float dy=lum[((y+h-1)%h)*w+x]-lum[((y+1)%h)*w+x];
            var n=new Vector3(dx*strength,dy*strength,1).normalized;
            // Components in [-1,1] are packed into [0,1]; a flat area gives (0.5,0.5,1).
            nc[y*w+x]=new Color(n.x*.5f+.5f,n.y*.5f+.5f,n.z*.5f+.5f,1);
        }
        // The final true marks the texture linear, so the packed vectors are not colour-converted.
        normal=new Texture2D(w,h,TextureFormat.RGBA32,true,true);
        normal.SetPixels(nc); normal.wrapMode=TextureWrapMode.Repeat; normal.filterMode=FilterMode.Trilinear; normal.anisoLevel=8; normal.Apply(true);
        owned.Add(normal);
        return t;
    }

    /// <summary>Attach a normal map to a material instance.</summary>
    public static void Bump(Material m,Texture2D n,float scale)
    {
        if(m==null || n==null || !m.HasProperty("_BumpMap")) return;
        m.SetTexture("_BumpMap",n); if(m.HasProperty("_BumpScale")) m.SetFloat("_BumpScale",scale);
        // Shaders that use the _NORMALMAP keyword sample the normal map only while it is enabled.
        m.EnableKeyword("_NORMALMAP");
    }

    public static void Free()
    {
        // Destroy is deferred to the end of the frame; entries already destroyed elsewhere are
        // skipped.
        foreach (var o in owned) if (o!=null) UnityEngine.Object.Destroy(o);
        owned.Clear();
    }
}
