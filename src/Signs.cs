/*
 * Places Japanese text labels as TextMesh objects using one dynamic OS font found on first use,
 * and keeps a running count of labels made since Reset. JpWords holds the word pools for the
 * signs.
 */
using System.Linq;
using UnityEngine;

public static class JpText
{
    static Font font;
    static bool tried;
    public static int Count;
    public const int MAX = 600;

    public static void Reset() { Count = 0; }

    static Font Get()
    {
        if (font == null && !tried)
        {
            // tried is set before the attempt, so the OS font lookup runs at most once, and a
            // failure makes every later Put do nothing.
            tried = true;
            try { font = Font.CreateDynamicFontFromOSFont(new[] { "Yu Gothic UI", "Yu Gothic", "Meiryo UI", "Meiryo", "MS Gothic", "Hiragino Sans", "Noto Sans CJK JP", "Arial Unicode MS" }, 64); }
            catch (System.Exception e) { PlsWorkBro.Log.LogWarning("no japanese font, signs stay blank: " + e.Message); }
            if (font != null && font.material != null)
            {
                try { font.material.SetInt("unity_GUIZTestMode", 4); font.material.renderQueue = 3000; }
                catch (System.Exception) { }
            }
        }
        return font;
    }

    public static void Put(Transform parent, string s, Vector3 pos, Vector3 dir, float size, Color col)
    {
        if (parent == null) return;
        Font f = Get();
        if (f == null) return;
        var o = new GameObject("JpText");
        o.transform.SetParent(parent, false);
        o.transform.position = pos;
        // The forward axis is set opposite dir, so the readable face of the text looks toward dir.
        o.transform.rotation = Quaternion.LookRotation(-dir, Vector3.up);
        var tm = o.AddComponent<TextMesh>();
        tm.font = f;
        tm.text = s;
        tm.fontSize = 64;
        // Font size stays at 64, the size the font was created with, so characterSize alone scales
        // the text from size.
        tm.characterSize = size / 6.4f;
        tm.anchor = TextAnchor.MiddleCenter;
        tm.alignment = TextAlignment.Center;
        tm.color = col;
        var r = o.GetComponent<MeshRenderer>();
        r.sharedMaterial = f.material;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;
        Count++;
    }

    /// <summary>
    /// Stacks the characters one per line for vertical layout, so "寿司" becomes 寿, a newline, then
    /// 司.
    /// </summary>
    public static string Vert(string s) { return string.Join("\n", s.ToCharArray().Select(c => c.ToString()).ToArray()); }
}

public static class JpWords
{
    public static readonly string[] Shop = new[] { "ラーメン", "たこ焼き", "焼き鳥", "うどん", "寿司", "居酒屋", "喫茶", "おでん" };
    public static readonly string[] Noren = new[] { "ラーメン", "うどん", "寿司", "酒", "そば", "焼肉" };
    public static readonly string[] Neon = new[] { "カラオケ", "ゲーム", "居酒屋", "ホテル", "薬局", "渋谷", "焼肉", "漫画", "麻雀", "ラーメン", "寿司", "セール", "スナック", "電気", "本屋", "映画" };
    public static readonly string[] Old = new[] { "宿", "酒", "茶屋", "薬", "鍛冶", "米", "呉服", "両替", "食堂", "道具" };
    public static readonly string[] Dir = new[] { "東", "北", "西", "南" };
    public static readonly string[] Ring = new[] { "内", "中", "外" };
}
