/*
 * Builds the whole walled-city level in one pass from a fixed random seed. Geometry piles up in
 * many mesh builders, one per material, and house and wall colliders are made as it goes. Stone
 * walls, ramps, streets, moat, keep, houses, fields, trees and hills are placed first, and each
 * later pass avoids the ramp strips and house footprints gathered earlier. Only at the end does
 * each builder spawn with its material, after which the root gets its behaviours, sky and camera
 * limits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public static partial class SkibidiWorld
{
    static void CookWalledForReal(Scene scene)
    {
        Mode = 2;
        var geo = HideBro.Begin(scene);   // the ground level to build on
        // Falls back to a ground height of 0 when no ground was found, so everything is then built
        // from y=0.
        float gy = geo.found ? geo.y : 0f;
        Layer = geo.layer;
        // blds is cleared here because the same list is later handed to InsideBro, so stale
        // entries from an earlier build would leak in.
        blds.Clear();
        root = new GameObject("WalledCity");
        // The root is only moved into the scene when that scene is valid and loaded; otherwise it
        // stays in the active scene.
        if (scene.IsValid() && scene.isLoaded) SceneManager.MoveGameObjectToScene(root, scene);

        // The seed is fixed, so the same sequence is drawn each build. Every later rng or RF call
        // uses this one sequence, so adding, removing or reordering a call shifts every placement
        // after it.
        var rng = new System.Random(90210);
        // Maps NextDouble's range of 0 up to but not including 1 onto the range from a up to but
        // not including b, for example RF(-1,1) gives a jitter of up to one unit either way.
        Func<float,float,float> RF = (a,b) => a + (float)rng.NextDouble()*(b-a);

        // The cube spans -0.5 to 0.5 on each axis, so a TRS scale applied to CubeMesh equals the
        // box's full size, which the ramp blocks and tower fins rely on.
        var cub = new MeshBro(1f,1f); cub.Box(new Vector3(-0.5f,-0.5f,-0.5f),new Vector3(0.5f,0.5f,0.5f),true,true,true); CubeMesh = cub.ToMesh("Cube"); meshes.Add(CubeMesh);
        CylMesh = ShapeBro.Cylinder(12); meshes.Add(CylMesh);
        SphMesh = ShapeBro.Lathe(new ProfileBro().Arc(0,0,1f,-90,90,8), 14); meshes.Add(SphMesh);
        mWarm = MatsGoBrr.Glow(new Color(1f,0.92f,0.70f), 3.0f);

        MakeRoofMeshes();
        var coneM = MakeCone(14);

        // stone: big blocks with mortar
        Texture2D stZ; var stoneTex = MatsGoBrr.TexN(64,64,(x,y)=>{
            // Running-bond bricks: rows are 16 pixels high and every odd row is shifted by 16, so
            // with 32-pixel bricks the joints alternate. For x=20, y=20: row=1, off=16,
            // bx=36%32=4, so the pixel is brick, not mortar.
            int row=y/16; int off=(row%2==0)?0:16; int bx=(x+off)%32;
            // Mortar is the single pixel line at the bottom of each row and at the start of each
            // brick.
            bool mortar = (y%16<1) || bx<1;
            float n = MatsGoBrr.Hash(x/2+row*7, y/2)*0.10f;
            return mortar ? new Color(0.42f,0.40f,0.37f) : new Color(0.74f-n,0.71f-n,0.66f-n);
        }, 2.4f, out stZ);
        var mStone = MatsGoBrr.Make(Color.white, 0f, 0.10f, stoneTex);
        MatsGoBrr.Bump(mStone, stZ, 1.0f);
        // plaster: pale panels with a framed window (3 tints)
        Texture2D plZ; var plaster = MatsGoBrr.TexN(64,64,(x,y)=>{
            float n = MatsGoBrr.Hash(x, y/2)*0.06f;
            // The brown frame covers a rectangle slightly larger than the window. Window pixels
            // are tested first, so only the frame's border shows.
            bool seam = x>=20 && x<=43 && y>=22 && y<=51;
            bool win  = x>=23 && x<=40 && y>=25 && y<=48;
            if (win) {
                // Mullions form a cross: a two-pixel vertical bar at x 31 to 32 and a one-pixel
                // horizontal bar at y 36.
                bool mull = (x>=31 && x<=32) || y==36;
                return mull ? new Color(0.35f,0.25f,0.15f) : new Color(0.2f,0.26f,0.36f);
            }
            if (seam) return new Color(0.36f,0.26f,0.16f);
            if (y<4 || y>60) return new Color(0.42f,0.32f,0.22f);   // base etching + cornice shadow
            return new Color(0.92f-n, 0.9f-n, 0.84f-n);
        }, 1.8f, out plZ);
        // All three tints share one plaster texture and bump map and differ only in their colour
        // multiplier, so houses vary in colour without extra textures.
        var mPlaster = new Material[3]{
            MatsGoBrr.Make(new Color(1f,0.97f,0.90f), 0f, 0.10f, plaster),
            MatsGoBrr.Make(new Color(0.96f,0.85f,0.70f), 0f, 0.10f, plaster),
            MatsGoBrr.Make(new Color(0.82f,0.82f,0.80f), 0f, 0.10f, plaster) };
        for (int i=0;i<3;i++) MatsGoBrr.Bump(mPlaster[i], plZ, 0.70f);
        // roof tiles
        Texture2D tlZ; var tiles = MatsGoBrr.TexN(64,64,(x,y)=>{
            float n = MatsGoBrr.Hash(x/3, y/4)*0.12f;
            // A dark grout line every 8 pixel rows gives horizontal tile courses.
            bool grout = (y%8)==0;
            return grout ? new Color(0.40f,0.18f,0.10f) : new Color(0.82f-n,0.38f-n*0.5f,0.20f);
        }, 2.2f, out tlZ);
        var mRoof = new Material[2]{
            MatsGoBrr.Make(Color.white, 0f, 0.15f, tiles),
            MatsGoBrr.Make(new Color(0.85f,0.7f,0.65f), 0f, 0.15f, tiles) };
        for (int i=0;i<2;i++) MatsGoBrr.Bump(mRoof[i], tlZ, 0.80f);
        // cobblestone
        Texture2D cbZ; var cob = MatsGoBrr.TexN(32,32,(x,y)=>{
            float n = MatsGoBrr.Hash(x/4+(y/8)*3, y/8)*0.12f;
            // Gaps run every 8 pixels on both axes, which gives a 4 by 4 grid of cobbles per
            // 32-pixel tile.
            bool gap = (x%8)==0 || (y%8)==0;
            return gap ? new Color(0.28f,0.27f,0.26f) : new Color(0.56f-n,0.54f-n,0.50f-n);
        }, 2.4f, out cbZ);
        var mCob = MatsGoBrr.Make(Color.white, 0f, 0.10f, cob);
        MatsGoBrr.Bump(mCob, cbZ, 0.9f);

        var mGround = TexBro.Ground();
        var mWater = TexBro.Water();
        var mRock = TexBro.Rock(new Color(0.9f,0.76f,0.66f));
        var mGiantDark = TexBro.Wood(new Color(0.14f,0.10f,0.09f));
        var mGiantEye = MatsGoBrr.Glow(new Color(0.5f,1f,0.6f), 3f);
        var mTorchFire = MatsGoBrr.Glow(new Color(1f,0.55f,0.15f), 3f);
        var mTrunk = MatsGoBrr.Make(new Color(0.33f,0.22f,0.14f));
        var mSpruce = MatsGoBrr.Make(new Color(0.12f,0.33f,0.2f));
        var mOak = MatsGoBrr.Make(new Color(0.3f,0.52f,0.2f));
        Material[] fieldMats = new Material[4] { TexBro.Crops(new Color(0.46f,0.68f,0.27f)), TexBro.Crops(new Color(0.95f,0.8f,0.34f)), TexBro.Crops(new Color(0.52f,0.37f,0.23f)), TexBro.Crops(new Color(0.66f,0.8f,0.34f)) };
        var mGrass = TexBro.Grass(new Color(0.36f,0.52f,0.33f));
        var mRockHill = TexBro.Rock(new Color(0.58f,0.60f,0.63f));
        // The texture scales set how often the grass and rock textures repeat across the large
        // hill spheres.
        mGrass.mainTextureScale=new Vector2(30,15);
        mRockHill.mainTextureScale=new Vector2(20,10);
        var mDecTile = TexBro.Tiles(new Color(0.26f,0.38f,0.66f));
        var mIron = TexBro.Metal(new Color(0.15f,0.15f,0.17f), 0.4f);
        var mWarmWood = TexBro.Wood(new Color(0.58f,0.38f,0.24f));

        // Each builder here collects geometry for exactly one material and is turned into an
        // object only at the spawn step near the end. Whatever is added to a builder takes that
        // builder's material.
        var ground = new MeshBro(0.25f,0.25f); var stone = new MeshBro(0.0625f,0.0625f);
        var roofF = new MeshBro[2]{ new MeshBro(1f,1f), new MeshBro(1f,1f) };
        var roofDec = new MeshBro(1f,1f);
        var cob2 = new MeshBro(0.25f,0.25f);
        var water = new MeshBro(1f,1f);
        MeshBro giant = new MeshBro(1f,1f), giantDark = new MeshBro(1f,1f);
        MeshBro giantEye = new MeshBro(1f,1f), torch = new MeshBro(1f,1f);
        MeshBro trunk = new MeshBro(1f,1f), spruce = new MeshBro(1f,1f), oak = new MeshBro(1f,1f);
        var hillG = new MeshBro(1f,1f); var hillR = new MeshBro(1f,1f);
        var fields = new MeshBro[4]{ new MeshBro(1f,1f), new MeshBro(1f,1f), new MeshBro(1f,1f), new MeshBro(1f,1f) };
        MeshBro dLamp = new MeshBro(1f,1f), dPost = new MeshBro(1f,1f);
        var chT = new ChunkyMeshBro[3]{ new ChunkyMeshBro(80f,1f/6f,0.2f), new ChunkyMeshBro(80f,1f/6f,0.2f), new ChunkyMeshBro(80f,1f/6f,0.2f) };
        var chR = new ChunkyMeshBro[2]{ new ChunkyMeshBro(80f,1f,1f), new ChunkyMeshBro(80f,1f,1f) };
        // hdStone and hdWood point at the stone and decor-post builders during the build and are
        // set back to null after the tree pass.
        hdStone = stone; hdWood = dPost;
        var hillPts = new List<Vector3>();
        // These footprints are passed with the ramp list to WFootOK and WTreeOK, so every later
        // placement is tested against them.
        var wPlaced = new List<Vector4>();   // [minx,minz,maxx,maxz] of every house footprint, padded by 1
        // The visible ground plane sits 0.01 below gy.
        ground.Plane(gy-0.01f, -6000f,-6000f,6000f,6000f, true);

        var gndGo = new GameObject("WalledGround"); gndGo.transform.SetParent(root.transform,false);
        // The 2-unit-thick box is centred at gy-1, so its top face lies exactly at gy.
        gndGo.transform.position = new Vector3(0f, gy-1f, 0f);
        AddBox(gndGo, Vector3.zero, new Vector3(12000f,2f,12000f));
        // house colliders all go under one parent
        var bodyParent = new GameObject("HouseCols");
        bodyParent.transform.SetParent(root.transform, false);

        // —— three walls: gatehouses, wall panels and a ramp up the inner face ——
        float[] wr = { W_RIN, W_RMID, W_ROUT };
        var ramps = new List<Vector4>();   // road xz for the house grid exclusion
        // For each of the three wall radii: four gatehouses, curved panels between them, and one
        // ramp per gate.
        for (int ri=0; ri<3; ri++) {
            float R = wr[ri];
            // The half-width of each gate gap is measured in radians. 44/R keeps the gap about 44
            // units of arc wide on either side of the gate, whatever the radius.
            float gHalf = 44f / R;   // half-angle per gate
            for (int g=0; g<4; g++) {
                float ang = g*Mathf.PI*0.5f;
                var gate = new Vector3(R*Mathf.Cos(ang), gy, R*Mathf.Sin(ang));
                // Gates sit at 0, 90, 180 and 270 degrees. The yaw atan2(cos, sin) gives a forward
                // direction of (cos ang, sin ang), so each gatehouse faces straight out along its
                // radius.
                Gatehouse(stone, giant, giantDark, giantEye, torch, gate, Mathf.Atan2(Mathf.Cos(ang), Mathf.Sin(ang))*Mathf.Rad2Deg, rng, JpWords.Ring[ri] + JpWords.Dir[g] + "門");
                // wall panels between the gates, with merlons on both faces
                float aStart = ang + gHalf;
                float aEnd = ang + Mathf.PI*0.5f - gHalf;
                // Panels are about 22 units of arc long. The count is rounded up, so no panel is
                // longer than that.
                int seg = Mathf.CeilToInt((aEnd-aStart)*R/22f);
                for (int s=0;s<seg;s++) {
                    float a0 = Mathf.Lerp(aStart,aEnd,(float)s/seg);
                    float a1 = Mathf.Lerp(aStart,aEnd,(float)(s+1)/seg);
                    Vector2 p0 = new Vector2(R*Mathf.Cos(a0), R*Mathf.Sin(a0));
                    Vector2 p1 = new Vector2(R*Mathf.Cos(a1), R*Mathf.Sin(a1));
                    // Each panel is 1.2 longer than its chord, so neighbouring straight panels
                    // overlap and no gap opens where the curve bends.
                    Vector2 mid = (p0+p1)*0.5f, tang = (p1-p0); float len = tang.magnitude+1.2f; tang.Normalize();
                    Vector2 outN = mid.normalized;
                    // atan2(x, y) of the tangent is the yaw that turns the box's local z axis
                    // along the panel.
                    float ry = Mathf.Atan2(tang.x,tang.y)*Mathf.Rad2Deg;
                    // the wall panel
                    SolidBox(stone, new Vector3(mid.x, gy+25f, mid.y), ry, new Vector3(W_TH,W_HT,len));
                    // Four merlons per panel: at a quarter of the panel's length either side of
                    // its middle, and 5.2 out from the centre line on both the outer and the inner
                    // face.
                    for (int oi=-1;oi<=1;oi+=2) for (int oh=-1;oh<=1;oh+=2) {
                        var pos = mid + tang*(oi*len*0.25f) + outN*(oh*5.2f);
                        stone.OBox(new Vector3(pos.x, gy+W_HT+1.7f, pos.y), ry, new Vector3(1.6f,3.4f,3.2f), true, false, true);
                    }
                    // Every third panel, starting with the second, gets a small lit box 6.35 out
                    // on each face.
                    if (s%3==1) { for (int oo=-1;oo<=1;oo+=2) { Vector2 cp = mid + outN*(oo*6.35f); torch.Box(new Vector3(cp.x-0.25f,gy+34f,cp.y-0.25f), new Vector3(cp.x+0.25f,gy+35f,cp.y+0.25f), true, true, true); } }
                    // a round watch tower every fifth panel
                    if (s%5==0 && s>0) {
                        stone.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(mid.x, gy, mid.y), Quaternion.identity, new Vector3(8.5f,58f,8.5f)));
                        roofF[0].AddMesh(coneM, Matrix4x4.TRS(new Vector3(mid.x, gy+W_HT+8f, mid.y), Quaternion.identity, new Vector3(20f,13f,20f)));
                        // The collider is centred at half the tower's height, matching a 58-tall
                        // cylinder that rises from gy.
                        AddCollider(new Vector3(mid.x, gy+29f, mid.y), new Vector3(15f,58f,15f));
                    }
                }
                // ramp: from the ground inside the wall up to its crest, beside the gate
                float th = ang + 62f/R;
                Vector2 dir = new Vector2(Mathf.Cos(th), Mathf.Sin(th));
                // The ramp top is 6.5 inside the wall radius, and its foot lies 110 further in.
                float z0 = R-6f-0.5f, z1 = z0-110f;    // top of wall  ->  foot of the ramp
                Vector2 q0 = dir*z0, q1 = dir*z1;
                // Stored as foot x,z then top x,z. WReserved, WFootOK and WTreeOK take this list
                // so that houses, fields and trees stay off the ramps.
                ramps.Add(new Vector4(q1.x,q1.y, q0.x,q0.y));
                // the slab is oriented along the slope
                var top = new Vector3(q0.x, gy+W_HT, q0.y);
                var bot = new Vector3(q1.x, gy, q1.y);
                Vector3 axis = (top-bot).normalized;
                Vector3 side = new Vector3(-dir.y, 0f, dir.x);
                // sn is the slab's up direction, at right angles to both the slope and the
                // sideways axis. LookRotation(axis, sn) points the slab's local z down the slope
                // with local y as its surface normal.
                Vector3 sn = Vector3.Cross(side, axis).normalized;
                var rot = Quaternion.LookRotation(axis, sn);
                // The extra 0.5 makes the slab overlap the wall crest and the ground slightly at
                // its ends.
                float slen = (top-bot).magnitude + 0.5f;
                Vector3 rc = (top+bot)*0.5f;
                // the slab plus a low curb on each side
                Action<Vector3,Vector3> rampBlock = (c,s) => { stone.AddMesh(CubeMesh, Matrix4x4.TRS(c, rot, s)); var rg=new GameObject("Ramp"); rg.transform.SetParent(root.transform,false); rg.transform.position=c; rg.transform.rotation=rot; rg.AddComponent<BoxCollider>().size=s; };
                // The 1-thick slab is pushed down by half its thickness, so its top surface lies
                // on the line from the foot to the crest.
                rampBlock(rc - sn*0.5f, new Vector3(8f,1f,slen));
                // The curbs sit at 4.2 either side of the centre line, at the edges of the 8-wide
                // slab, raised 0.8 along the normal.
                for (int o=-1;o<=1;o+=2) rampBlock(rc + sn*0.8f + side*(o*4.2f), new Vector3(0.7f,1.6f,slen));
            }
        }

        // cobbled streets: four axis roads out to the fields and a square round the keep
        float roadEnd = 980f;
        // The four axis roads are 12 wide and start at 62 from the centre, where the central
        // square ends, and run out to roadEnd.
        cob2.Box(new Vector3(62f,gy,-6f), new Vector3(roadEnd,gy+0.03f,6f), true,false,false);
        cob2.Box(new Vector3(-roadEnd,gy,-6f), new Vector3(-62f,gy+0.03f,6f), true,false,false);
        cob2.Box(new Vector3(-6f,gy,62f), new Vector3(6f,gy+0.03f,roadEnd), true,false,false);
        cob2.Box(new Vector3(-6f,gy,-roadEnd), new Vector3(6f,gy+0.03f,-62f), true,false,false);
        cob2.Box(new Vector3(-62f,gy,-62f), new Vector3(62f,gy+0.03f,62f), true,false,false);
        // three ring streets
        float[] ringR = { 130f, 340f, 540f };
        for (int ri=0; ri<3; ri++) {
            float R = ringR[ri];
            // Segments are about 14 units of arc each, for example R=130 gives
            // ceil(2π·130/14)=ceil(58.3)=59 segments. Each is lengthened by 0.4 so the chords
            // meet.
            int seg = Mathf.CeilToInt(Mathf.PI*2f*R/14f);
            for (int s=0;s<seg;s++) {
                float a0 = Mathf.PI*2f*s/seg, a1 = Mathf.PI*2f*(s+1)/seg;
                Vector2 p0 = new Vector2(R*Mathf.Cos(a0), R*Mathf.Sin(a0));
                Vector2 p1 = new Vector2(R*Mathf.Cos(a1), R*Mathf.Sin(a1));
                Vector2 mid = (p0+p1)*0.5f, tang = p1-p0;
                cob2.OBox(new Vector3(mid.x, gy+0.02f, mid.y), Mathf.Atan2(tang.x,tang.y)*Mathf.Rad2Deg, new Vector3(7.6f,0.04f,tang.magnitude+0.4f), true,false,false);
            }
        }
        // moat: a bridge on each axis, low walls along both banks elsewhere
        float moatR = 280f; int moatSeg = 72;
        for (int s=0; s<moatSeg; s++) {
            float a0 = Mathf.PI*2f*(s-0.5f)/moatSeg, a1 = Mathf.PI*2f*(s+0.5f)/moatSeg;
            Vector2 p0 = new Vector2(moatR*Mathf.Cos(a0), moatR*Mathf.Sin(a0));
            Vector2 p1 = new Vector2(moatR*Mathf.Cos(a1), moatR*Mathf.Sin(a1));
            Vector2 mid = (p0+p1)*0.5f, tang = p1-p0; float len = tang.magnitude; tang.Normalize();
            Vector2 outN = mid.normalized;
            float ry = Mathf.Atan2(tang.x,tang.y)*Mathf.Rad2Deg;
            water.OBox(new Vector3(mid.x, gy+0.05f, mid.y), ry, new Vector3(8f,0.04f,len+0.4f), true,false,false);
            float am = (a0+a1)*0.5f;
            // am is the segment's middle angle. Shifting it by π/4, wrapping into a quarter turn
            // and then subtracting π/4 gives its distance in radians from the nearest axis.
            float off = Mathf.Abs(Mathf.Repeat(am+Mathf.PI*0.25f, Mathf.PI*0.5f) - Mathf.PI*0.25f);
            // Dividing 9 by the moat radius turns 9 units of arc into an angle, so the test means
            // within about 9 units of an axis.
            if (off < 9f/moatR) {
                SolidBox(stone, new Vector3(mid.x, gy, mid.y), ry, new Vector3(12f,0.5f,11f));
            } else {
                // Elsewhere, two low walls run 4.4 either side of the moat's centre line, just
                // outside the 8-wide water strip.
                for (int o=-1;o<=1;o+=2) {
                    Vector2 wp = mid + outN*(o*4.4f);
                    SolidBox(stone, new Vector3(wp.x, gy+0.6f, wp.y), ry, new Vector3(0.8f,1.2f,len+0.3f));
                }
            }
        }

        // central keep with four corner towers
        stone.Box(new Vector3(-22f,gy,-16f), new Vector3(22f,gy+34f,16f), true,false,true);
        AddCollider(new Vector3(0f,gy+17f,0f), new Vector3(44f,34f,32f));
        for (int ox=-1;ox<=1;ox+=2) for (int oz=-1;oz<=1;oz+=2) {
            // Corner towers at x ±24 and z ±18 stand just outside the keep's half-sizes of 22 and
            // 16.
            var tp = new Vector3(ox*24f, gy, oz*18f);
            stone.AddMesh(CylMesh, Matrix4x4.TRS(tp, Quaternion.identity, new Vector3(5.5f,46f,5.5f)));
            roofDec.AddMesh(coneM, Matrix4x4.TRS(tp + new Vector3(0f,46f,0f), Quaternion.identity, new Vector3(14f,14f,14f)));
            AddCollider(tp + new Vector3(0f,23f,0f), new Vector3(11f,46f,11f));
        }
        // a spire with a blue cone on top of the keep
        stone.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(0f,gy+34f,0f), Quaternion.identity, new Vector3(8f,26f,8f)));
        roofDec.AddMesh(coneM, Matrix4x4.TRS(new Vector3(0f,gy+60f,0f), Quaternion.identity, new Vector3(18f,18f,18f)));
        // a glowing strip on the keep's south face
        torch.Box(new Vector3(-3f,gy+3f,-16.4f), new Vector3(3f,gy+6f,-16f), true, true, true);
        // a small fountain basin north of the keep
        stone.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(0f,gy,-50f), Quaternion.identity, new Vector3(7f,1f,7f)));
        water.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(0f,gy+0.9f,-50f), Quaternion.identity, new Vector3(6.3f,0.2f,6.3f)));
        // The thin, taller cylinder is the fountain's central spout.
        stone.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(0f,gy,-50f), Quaternion.identity, new Vector3(1f,3.5f,1f)));
        AddCollider(new Vector3(0f,gy+0.5f,-50f), new Vector3(14f,1f,14f));

        // The spacing of the house grid, in world units.
        float gridStep = 16f;
        // —— houses fill the inner ring and the outer belt, clear of the ring
        // streets, the moat, the axis roads and the ramps ——
        for (float bx=-420f; bx<=420f; bx+=gridStep) for (float bz=-420f; bz<=420f; bz+=gridStep) {
            float x=bx+RF(-1f,1f), z=bz+RF(-1f,1f);
            float r=Mathf.Sqrt(x*x+z*z);
            bool mainRing = r>70f && r<205f;
            bool outer = r>242f && r<408f;
            // Only two annuli are built on: 70 to 205 and 242 to 408 from the centre.
            if (!mainRing && !outer) continue;
            if (Mathf.Abs(x)<12f || Mathf.Abs(z)<12f) continue;
            // Spots within 9 of the ring streets at 130 and 340 are dropped. The street at 540
            // lies outside this grid.
            if (Mathf.Abs(r-130f)<9f || Mathf.Abs(r-340f)<9f) continue;
            // This band around the moat at radius 280 is kept clear.
            if (r>262f && r<298f) continue;
            if (WReserved(ramps,x,z,11f)) continue;
            // Spots that pass the filters are kept with a chance of 62% in the inner ring and 72%
            // in the outer belt.
            if (rng.NextDouble()>(mainRing ? 0.62 : 0.72)) continue;
            float w = mainRing ? RF(10f,13.5f) : RF(8f,11f);
            float dep=mainRing ? RF(10f,13.5f) : RF(8f,11f);
            float ph = mainRing ? RF(7f,12f) : RF(5f,8.5f);
            float rh = mainRing ? RF(4f,6f) : RF(3f,5f);
            // Sizes are drawn before this check, so a rejected house still uses up random values.
            if (!WFootOK(x,z,w,dep,ramps, wPlaced)) continue;
            int tint = rng.Next(3);
            PlaceHouseG(chT[tint], chR[rng.Next(2)], bodyParent, x,z,w,dep,ph,rh, rng.NextDouble()<0.5, gy);
            // About 16% of houses also get a board with a name picked from JpWords.Old.
            if (rng.NextDouble()<0.16) HouseBoard(hdWood, x,z,w,dep,ph,gy, JpWords.Old[rng.Next(JpWords.Old.Length)]);
        }
        // houses along the four axis roads further out
        for (int si=0; si<4; si++) {
            float a = si*Mathf.PI*0.5f;
            Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            Vector2 tg = new Vector2(-Mathf.Sin(a), Mathf.Cos(a));
            // Distances 694 to 918 in steps of 16 give 15 rows. Offsets from -80 to 80 give 11
            // columns, and the skip below removes only offset 0, which keeps the road itself
            // clear.
            for (float dist=694f; dist<930f; dist+=16f) for (float so=-80f; so<=80f; so+=16f) {
                // Each remaining slot is kept with a 68% chance. The short-circuit means no random
                // number is drawn for the skipped centre slot.
                if (Mathf.Abs(so)<14f || rng.NextDouble()>0.68) continue;
                var p = d*dist + tg*so;
                float px2=p.x + RF(-1f,1f), pz2=p.y + RF(-1f,1f);
                float w2=RF(8f,11f), dep2=RF(8f,11f);
                if (!WFootOK(px2,pz2,w2,dep2, ramps, wPlaced)) continue;
                int tint = rng.Next(3);
                PlaceHouseG(chT[tint], chR[rng.Next(2)], bodyParent, px2,pz2,w2,dep2, RF(5f,8.5f),RF(3f,5f), rng.NextDouble()<0.5, gy);
            }
        }

        // —— the wider belt out in the field: groves, farmsteads, a few towers and crop fields ——
        int wtPlaced = 0;
        // A 40-unit grid over the field belt between radius 458 and 640. One draw rr picks what a
        // cell holds: below 0.25 a tree cluster, below 0.30 a farmstead, below 0.32 a tower, below
        // 0.82 a crop field, otherwise nothing.
        for (float x=-640f; x<=640f; x+=40f) for (float z=-640f; z<=640f; z+=40f) {
            float len=Mathf.Sqrt(x*x+z*z);
            if (len<458f || len>640f) continue;
            if (Mathf.Abs(x)<22f || Mathf.Abs(z)<22f) continue;
            // Spots within 7 of the outer ring street at 540 are dropped.
            if (Mathf.Abs(len-540f)<7f) continue;
            if (WReserved(ramps,x,z,24f)) continue;
            double rr=rng.NextDouble();
            if (rr<0.25) {
                // Seven points scattered within 17 units become trees later. hillPts is used here
                // only for tree positions.
                for (int t=0;t<7;t++) hillPts.Add(new Vector3(x+RF(-17f,17f), gy, z+RF(-17f,17f)));
            } else if (rr<0.30) {
                if (!WFootOK(x,z,14f,22f,ramps, wPlaced)) continue;
                int tint = rng.Next(3); PlaceHouseG(chT[tint], chR[1], bodyParent, x,z, 14f,22f, 7f,5f, false, gy);
            } else if (rr<0.32 && wtPlaced<6) {
                if (!WFootOK(x,z,10f,10f,ramps, wPlaced)) continue;
                // a small stone tower with a pointed roof
                wtPlaced++;
                stone.Box(new Vector3(x-3.5f,gy,z-3.5f), new Vector3(x+3.5f,gy+14f,z+3.5f), false, false, true);
                AddCollider(new Vector3(x,gy+7f,z), new Vector3(7f,14f,7f));
                roofF[0].AddMesh(coneM, Matrix4x4.TRS(new Vector3(x, gy+14f, z), Quaternion.identity, new Vector3(9f,5f,9f)));
                for (int o=0;o<4;o++) stone.AddMesh(CubeMesh, Matrix4x4.TRS(new Vector3(x, gy+12f, z-4f), Quaternion.Euler(0,0,45f+o*90f), new Vector3(1.2f,18f,0.3f)));
            } else if (rr<0.82) {
                // Fields use tighter margins than the cell filter, so that a 36-unit square does
                // not reach the axis roads or the street at 540.
                if (len<464f || len>626f || Mathf.Abs(len-540f)<26f || Mathf.Abs(x)<25f || Mathf.Abs(z)<25f) continue;
                // Each field picks one of four crop materials by which builder it goes into.
                fields[rng.Next(4)].Plane(gy+0.025f, x-18f, z-18f, x+18f, z+18f, true);
            }
        }
        // scattered trees beyond the town
        for (int i=0;i<380;i++) {
            float a = RF(0f,Mathf.PI*2f), d=RF(740f,1300f);
            float x=d*Mathf.Cos(a), z=d*Mathf.Sin(a);
            if (Mathf.Abs(x)<110f || Mathf.Abs(z)<110f) continue;
            hillPts.Add(new Vector3(x, gy, z));
        }
        // sculpted hills far out: squashed sphere lobes
        for (int i=0;i<28;i++) {
            float a = RF(0f,Mathf.PI*2f), d=RF(1600f,2400f);
            float r = RF(130f,280f);
            (i%3==0?hillR:hillG).AddMesh(SphMesh, Matrix4x4.TRS(new Vector3(d*Mathf.Cos(a), gy-15f, d*Mathf.Sin(a)), Quaternion.identity, new Vector3(r, RF(70f,170f), r)));
        }
        // lamp posts along both sides of the axis roads, clear of the walls
        for (int li=0; li<4; li++) {
            float a = li*Mathf.PI*0.5f;
            Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
            Vector2 tg = new Vector2(-Mathf.Sin(a), Mathf.Cos(a));
            // Lamps every 28 units from 70 out to the road's end, skipping anything within 52 of
            // each wall radius so none stand in a gatehouse.
            for (float dist=70f; dist<roadEnd; dist+=28f) {
                if (Mathf.Abs(dist-W_RIN)<52f || Mathf.Abs(dist-W_RMID)<52f || Mathf.Abs(dist-W_ROUT)<52f) continue;
                for (int so=-1; so<=1; so+=2) {
                    Vector2 lp = d*dist + tg*(so*7.5f);
                    dLamp.AddMesh(CylMesh, Matrix4x4.TRS(new Vector3(lp.x, gy, lp.y), Quaternion.identity, new Vector3(0.14f,4f,0.14f)));
                    // The lamp head goes into torch, so it takes the same glowing torch material as
                    // the wall lights.
                    torch.Box(new Vector3(lp.x-0.3f,gy+4f,lp.y-0.3f), new Vector3(lp.x+0.3f,gy+4.7f,lp.y+0.3f), true, true, true);
                }
            }
        }

        // tree materials: gradient foliage and bark
        var mLeafA = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.15f,0.25f,0.12f), new Color(0.4f,0.54f,0.22f)));
        var mLeafB = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.36f,0.52f,0.14f), new Color(0.74f,0.88f,0.32f)));
        var mLeafC = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.12f,0.4f,0.1f), new Color(0.46f,0.86f,0.2f)));
        var mBark = MatsGoBrr.Make(Color.white, 0f, 0.05f, MatsGoBrr.Grad(new Color(0.26f,0.17f,0.12f), new Color(0.52f,0.34f,0.24f)));
        // All gathered tree points are filtered only here, after every ramp and house exists.
        // Points that fail WTreeOK are removed before CookTreeSet builds them.
        hillPts.RemoveAll(wtp => !WTreeOK(wtp.x, wtp.z, ramps, wPlaced));
        // CookTreeSet gets its own seed 777, so the trees it builds do not draw from rng.
        CookTreeSet(hillPts, mLeafA, mLeafB, mLeafC, mBark, "WTree", 777, false, 420f, gy);
        Spawn("WLampIron", dLamp, mIron, true);
        Spawn("WWoodDecor", dPost, mWarmWood, true);
        // Cleared after the tree pass and the lamp and decor spawns.
        hdStone = null; hdWood = null;

        Spawn("Ground", ground, mGround, false);

        // From here each builder is spawned with its material. Anything added to a builder after
        // its spawn call would not appear in that spawned object.
        Spawn("WStone", stone, mStone, true);
        for (int i=0;i<3;i++) chT[i].Spawn("WPlaster"+i, mPlaster[i], true, 520f, gy);
        for (int i=0;i<2;i++) chR[i].Spawn("WRoofH"+i, mRoof[i], true, 520f, gy);   // only dense roofs are chunked
        for (int i=0;i<2;i++) Spawn("WRoof"+i, roofF[i], mRoof[i], true);   // spires and towers
        Spawn("WRoofBlue", roofDec, mDecTile, true);
        Spawn("WCobble", cob2, mCob, false);
        Spawn("WWater", water, mWater, false);
        Spawn("WGiant", giant, mRock, true);
        Spawn("WGiantDark", giantDark, mGiantDark, false);
        Spawn("WGiantEye", giantEye, mGiantEye, false);
        Spawn("WTorch", torch, mTorchFire, false);
        Spawn("WTrunk", trunk, mTrunk, true);
        Spawn("WSpruce", spruce, mSpruce, true);
        Spawn("WOak", oak, mOak, true);
        Spawn("WHill", hillG, mGrass, false);
        Spawn("WHillG", hillR, mRockHill, false);
        for (int i=0;i<4;i++) Spawn("WField"+i, fields[i], fieldMats[i], false);

        // InsideBro gets the same blds list that was cleared at the start of this build.
        var ins = root.AddComponent<InsideBro>(); ins.List = blds;
        Lay(root);
        // warm sunset sky
        SkyBro.Apply(new Color(0.93f,0.66f,0.48f), 500f, 4200f,
                     new Color(0.56f,0.48f,0.46f), new Color(0.95f,0.58f,0.36f));
        var dk = root.AddComponent<DarkModeBro>(); dk.Factor = 0.70f; dk.Tint = new Color(1f,0.78f,0.55f);
        // HideBro.Hide runs only after root is fully built, and it is given root as well as the
        // scene.
        HideBro.Hide(scene, root);
        // The runner targets the scene and is told to skip root.
        var rb = root.AddComponent<RunnerBro>(); rb.Target = scene; rb.Skip = root;
        root.AddComponent<TickTockBro>();
        var zb = root.AddComponent<ZoomOutBro>(); zb.Far = 9000f; zb.NearClip = 0.6f; zb.LimitScale = 200f;
        root.AddComponent<FreeCamBro>();
        // The map half-extents of 1300 match the farthest tree distance. The hills out to 2400 lie
        // beyond these limits.
        zb.MapHalfX = 1300f; zb.MapHalfZ = 1300f;
        var ych = root.AddComponent<YallComeHere>(); ych.Engage = 60f;

        PlsWorkBro.Log.LogInfo("OOOHHHH walled city is cooked");
    }
}
