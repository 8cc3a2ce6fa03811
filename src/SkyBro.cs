/*
 * Replaces the scene's fog, ambient light and camera backgrounds, and passes sun, shadow and
 * post-processing changes to LightBro. SkyBro.Apply snapshots the original render settings on its
 * first call only, starts LightBro, stores the new values and writes them through Reapply. Reapply
 * can be called again to put the values back after something else changes them. LightBro.Hold is
 * reached from Reapply and does its work about once a second; it changes each light, volume or
 * camera layer once, tracked by instance id, and records an undo action at that moment.
 * SkyBro.Restore writes back the snapshot and runs LightBro.Restore, which replays the undo
 * actions newest first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>Fog, ambient light and camera background overrides. The original settings are saved once and put back on Restore.</summary>
public static class SkyBro
{
    /// <summary>
    /// saved: the o-fields hold the scene's own values; active: Reapply may write the overrides.
    /// </summary>
    private static bool saved, active;
    private static bool oFog; private static FogMode oMode; private static Color oFogC; private static Color oSkyA,oEqA,oGndA;
    /// <summary>
    /// sky, fogC, amb, fogStart and fogEnd hold the current override targets that Reapply writes.
    /// </summary>
    private static Color sky,fogC,amb; private static float oS,oE,fogStart,fogEnd;
    private static AmbientMode oAmbMode;
    /// <summary>
    /// Original clear flags and background colour per camera, recorded the first time Reapply
    /// overrides that camera.
    /// </summary>
    private static readonly Dictionary<Camera,CameraClearFlags> flags=new();
    private static readonly Dictionary<Camera,Color> bgs=new();

    /// <summary>
    /// Multipliers applied to the requested fog distances: start 100 and end 400 become 60 and 260.
    /// </summary>
    public const float FogStartScale=0.6f,FogEndScale=0.65f;

    public static void Apply(Color fogColor,float start,float end,Color ambient,Color skyColor)
    {
        if(!saved)
        {
            // In Unity, ambientLight is the same value as ambientSkyColor, so saving oSkyA also
            // covers the flat ambient written later.
            oFog=RenderSettings.fog; oMode=RenderSettings.fogMode; oFogC=RenderSettings.fogColor;
            oS=RenderSettings.fogStartDistance; oE=RenderSettings.fogEndDistance; oAmbMode=RenderSettings.ambientMode;
            oSkyA=RenderSettings.ambientSkyColor; oEqA=RenderSettings.ambientEquatorColor; oGndA=RenderSettings.ambientGroundColor;
            saved=true;
            // Runs only when a fresh snapshot is taken, so repeated Apply calls don't restart
            // LightBro.
            LightBro.Begin();
        }
        // Later Apply calls only replace these targets; the snapshot keeps the scene's original
        // values.
        fogC=fogColor; fogStart=start*FogStartScale; fogEnd=end*FogEndScale; amb=ambient; sky=skyColor;
        active=true;
        Reapply();
    }

    public static void Reapply()
    {
        if(!active) return;
        RenderSettings.fog=true; RenderSettings.fogMode=FogMode.Linear; RenderSettings.fogColor=fogC;
        RenderSettings.fogStartDistance=fogStart; RenderSettings.fogEndDistance=fogEnd;
        RenderSettings.ambientMode=AmbientMode.Flat; RenderSettings.ambientLight=amb;
        LightBro.Hold();
        foreach(var c in Camera.allCameras)
        {
            // Only cameras clearing to skybox or a solid colour are touched; depth-only and
            // no-clear cameras keep their setup.
            if(c==null || (c.clearFlags!=CameraClearFlags.Skybox && c.clearFlags!=CameraClearFlags.Color)) continue;
            // The original is stored only once, so later Reapply calls, which find the camera
            // already on Color, never overwrite it.
            if(!flags.ContainsKey(c)) { flags[c]=c.clearFlags; bgs[c]=c.backgroundColor; }
            c.clearFlags=CameraClearFlags.Color; c.backgroundColor=sky;
        }
    }

    public static void Restore()
    {
        // Render settings are written back only if Apply took a snapshot.
        if(saved)
        {
            RenderSettings.fog=oFog; RenderSettings.fogMode=oMode; RenderSettings.fogColor=oFogC;
            RenderSettings.fogStartDistance=oS; RenderSettings.fogEndDistance=oE;
            RenderSettings.ambientMode=oAmbMode; RenderSettings.ambientSkyColor=oSkyA; RenderSettings.ambientEquatorColor=oEqA; RenderSettings.ambientGroundColor=oGndA;
            LightBro.Restore();
        }
        foreach(var kv in flags) if(kv.Key!=null) { kv.Key.clearFlags=kv.Value; kv.Key.backgroundColor=bgs[kv.Key]; }
        flags.Clear(); bgs.Clear();
        active=false; saved=false;
    }
}

/// <summary>Sun, shadow and post-processing overrides. Hold() re-applies them about once a second while active;
/// every change registers an undo action that Restore() runs in reverse order.</summary>
public static class LightBro
{
    public static readonly Color SunColor=new Color(1f,0.96f,0.9f);
    public const float SUN_INTENSITY=1f;
    public const float SHADOW_DISTANCE=600f;

    /// <summary>
    /// Undo actions in the order the changes were made; Restore runs them newest first.
    /// </summary>
    private static readonly List<System.Action> undo=new();
    // each object is changed once; its undo is recorded at that time
    private static readonly HashSet<int> done=new();
    private static readonly string[] OffEffects={"Fog","DepthOfField","MotionBlur","TiltShift","Blur","RadialBlur"};
    /// <summary>
    /// oDist and oCascades are the quality settings seen at Begin; on gates Hold and Restore; next
    /// is the unscaled time of the next allowed Hold pass.
    /// </summary>
    private static float oDist; private static int oCascades; private static bool on; private static float next;

    public static void Begin()
    {
        Restore(); // a second Begin must not snapshot our own overrides as the originals
        on=true; next=0f;
        oDist=QualitySettings.shadowDistance; oCascades=QualitySettings.shadowCascades;
        PlsWorkBro.Log.LogInfo("[Light] ambientMode="+RenderSettings.ambientMode+" fog="+RenderSettings.fog
            +" shadows="+QualitySettings.shadows+" shadowDistance="+oDist);
        Hold();
    }

    /// <summary>Run every frame while the mod is loaded; does its work at most once per second.</summary>
    public static void Hold()
    {
        // Unscaled time keeps the cadence running while the game's time scale is zero.
        if(!on || Time.unscaledTime<next) return;
        next=Time.unscaledTime+1f; // ~1 Hz is enough
        // Any failure is logged and the pass runs again a second later; changes made before the
        // exception stay in place.
        try
        {
            if(QualitySettings.shadows!=ShadowQuality.Disable)
            {
                if(QualitySettings.shadowDistance<SHADOW_DISTANCE) QualitySettings.shadowDistance=SHADOW_DISTANCE;
                QualitySettings.shadowCascades=4;
            }
            Lights();
            Scripts();
            Cameras();
        }
        catch(System.Exception e){ PlsWorkBro.Log.LogWarning($"[Light] failed: {e.Message}"); }
    }

    /// <summary>Every directional light gets the sun colour, full intensity, no cookie and soft shadows.</summary>
    private static void Lights()
    {
        foreach(var l in Object.FindObjectsOfType<Light>())
        {
            // done.Add is false for an id already seen, so each light is changed once; lights that
            // appear later are caught on a later pass.
            if(l==null || l.type!=LightType.Directional || !done.Add(l.GetInstanceID())) continue;
            // snapshot before anything, so the undo writes back what we found
            var c0=l.color; var i0=l.intensity; var s0=l.shadowStrength; var sh0=l.shadows; var k0=l.cookie;
            PlsWorkBro.Log.LogInfo($"[Light] sun {l.name} color={c0} intensity={i0} shadows={sh0} cookie={(k0!=null?k0.name:"none")}");
            l.color=SunColor; l.intensity=SUN_INTENSITY; l.cookie=null;
            l.shadows=LightShadows.Soft; l.shadowStrength=0.75f;
            // The lambda captures this light's own snapshot; a destroyed light is skipped.
            undo.Add(()=>{ if(l!=null){ l.color=c0; l.intensity=i0; l.cookie=k0; l.shadows=sh0; l.shadowStrength=s0; } });
        }
    }

    /// <summary>Disables LightGradientVolume scripts and cleans post-processing volumes, making one global if none is.</summary>
    private static void Scripts()
    {
        var vols=new List<MonoBehaviour>(); bool hasGlobal=false;
        foreach(var mb in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if(mb==null) continue;
            // Types are matched by name and their members read by reflection, so no compile-time
            // reference to them is needed.
            var t=mb.GetType().Name;
            if(t=="LightGradientVolume" && mb.enabled) { mb.enabled=false; undo.Add(()=>{ if(mb!=null) mb.enabled=true; }); PlsWorkBro.Log.LogInfo($"[Light] disabled LightGradientVolume on {mb.name}"); }
            else if(t=="PostProcessVolume")
            {
                vols.Add(mb);
                var fi0=mb.GetType().GetField("isGlobal"); if(fi0!=null && (bool)fi0.GetValue(mb)) hasGlobal=true;
            }
        }
        foreach(var vol in vols)
        {
            // Each volume is handled once; at most one is made global per pass, and only when none
            // already was.
            if(!done.Add(vol.GetInstanceID())) continue;
            var fi=vol.GetType().GetField("isGlobal");
            PlsWorkBro.Log.LogInfo($"[Light] post volume {vol.name} global={(fi!=null?fi.GetValue(vol):"?")}");
            // a local volume only reaches cameras inside it, so make one global if none is
            if(!hasGlobal && fi!=null) { fi.SetValue(vol,true); hasGlobal=true; undo.Add(()=>{ if(vol!=null) fi.SetValue(vol,false); }); }
            CleanProfile(vol);
        }
    }

    /// <summary>Turns off the effects named in OffEffects in a volume's profile; each is switched back on by Restore.</summary>
    private static void CleanProfile(MonoBehaviour vol)
    {
        // Expects profile.settings to be a list of effects whose enabled member is an object with
        // a value field; anything else is skipped.
        var pi=vol.GetType().GetProperty("profile");
        var profile=pi!=null?pi.GetValue(vol,null):null; if(profile==null) return;
        var sf=profile.GetType().GetField("settings");
        var list=sf!=null?sf.GetValue(profile) as System.Collections.IEnumerable:null; if(list==null) return;
        foreach(var s in list)
        {
            if(s==null || System.Array.IndexOf(OffEffects,s.GetType().Name)<0) continue;
            var ef=s.GetType().GetField("enabled"); var param=ef!=null?ef.GetValue(s):null;
            var val=param!=null?param.GetType().GetField("value"):null;
            if(val==null) continue;
            var old=val.GetValue(param);
            val.SetValue(param,false); undo.Add(()=>val.SetValue(param,old));
            PlsWorkBro.Log.LogInfo($"[Light] disabled {s.GetType().Name} on {vol.name}");
        }
    }

    /// <summary>On each camera's PostProcessLayer: antialiasing mode 3 is lowered to 2, and the layer's fog is
    /// enabled with the skybox excluded.</summary>
    private static void Cameras()
    {
        foreach(var cam in Camera.allCameras)
        {
            if(cam==null) continue;
            var lay=cam.GetComponent("PostProcessLayer");
            if(lay==null || !done.Add(lay.GetInstanceID())) continue;

            var aa=lay.GetType().GetField("antialiasingMode");
            if(aa!=null)
            {
                var oldAa=aa.GetValue(lay); PlsWorkBro.Log.LogInfo($"[Light] camera {cam.name} antialiasing={oldAa}");
                // The enum field is compared as an integer; Enum.ToObject makes 2 a value of the
                // field's own enum type, so SetValue accepts it.
                if(System.Convert.ToInt32(oldAa)==3) { aa.SetValue(lay,System.Enum.ToObject(aa.FieldType,2)); undo.Add(()=>{ if(lay!=null) aa.SetValue(lay,oldAa); }); }
            }
            var fi=lay.GetType().GetField("fog"); var fog=fi!=null?fi.GetValue(lay):null;
            if(fog==null) continue;
            var en=fog.GetType().GetField("enabled"); var ex=fog.GetType().GetField("excludeSkybox");
            if(en==null || ex==null) continue;
            var oldEn=en.GetValue(fog); var oldEx=ex.GetValue(fog);
            en.SetValue(fog,true); ex.SetValue(fog,true);   // keep the fog off the sky
            undo.Add(()=>{ en.SetValue(fog,oldEn); ex.SetValue(fog,oldEx); });
            PlsWorkBro.Log.LogInfo($"[Light] camera {cam.name} path={cam.actualRenderingPath} postFog {oldEn} -> True");
        }
    }

    public static void Restore()
    {
        if(!on) return;
        on=false;
        // Reverse order writes the earliest snapshot last; each action's exception is swallowed so
        // one failing undo doesn't stop the rest.
        for(int i=undo.Count-1;i>=0;i--) try{ undo[i](); }catch{}
        // Clearing done lets the next Begin change and record every object again.
        undo.Clear(); done.Clear();
        QualitySettings.shadowDistance=oDist; QualitySettings.shadowCascades=oCascades;
    }
}
