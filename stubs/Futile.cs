// Stand-in for the parts of Futile, the game's 2D rendering library, that the plug-in calls.
// Nothing is drawn: atlases, fonts and labels only hold what the plug-in sets and reads.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Futile
{
    public static FAtlasManager atlasManager = new FAtlasManager();
    public static float resourceScale = 1f;
    public static float resourceScaleInverse = 1f;
}

public class FutileException : Exception
{
    public FutileException(string message) : base(message)
    {
    }
}

public class FAtlasManager
{
    private readonly Dictionary<string, FAtlasElement> _elementsByName = new Dictionary<string, FAtlasElement>();
    private readonly Dictionary<string, FFont> _fontsByName = new Dictionary<string, FFont>();

    // Reads the PNG that AssetManager resolves for the path; its size comes from the PNG header.
    public FAtlas LoadImage(string imagePath)
    {
        string file = AssetManager.ResolveFilePath(imagePath + ".png");
        if (!File.Exists(file))
        {
            throw new FutileException("Couldn't load the atlas image " + imagePath);
        }
        byte[] header = new byte[24];
        using (FileStream stream = File.OpenRead(file))
        {
            stream.ReadExactly(header);
        }
        // The size comes from the PNG header's width and height, read big-endian from bytes 16 and
        // 20; no pixels are loaded, unlike Futile, which loads the image as a texture.
        Vector2 size = new Vector2(BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)));
        FAtlas atlas = new FAtlas { textureSize = size };
        FAtlasElement element = new FAtlasElement
        {
            name = imagePath,
            atlas = atlas,
            sourcePixelSize = size,
            sourceRect = new Rect(0f, 0f, size.x, size.y),
            uvRect = new Rect(0f, 0f, 1f, 1f)
        };
        atlas.elements.Add(element);
        _elementsByName[element.name] = element;
        return atlas;
    }

    public void LoadFont(string name, string elementName, string configPath, float offsetX, float offsetY, FTextParams textParams, float fontScale)
    {
        _fontsByName[name] = new FFont(name, _elementsByName[elementName], configPath, offsetX, offsetY, textParams, fontScale);
    }

    public FFont GetFontWithName(string fontName)
    {
        if (!_fontsByName.TryGetValue(fontName, out FFont font))
        {
            throw new FutileException("Couldn't find font named " + fontName);
        }
        return font;
    }
}

public class FAtlas
{
    public List<FAtlasElement> elements = new List<FAtlasElement>();
    public Vector2 textureSize;
}

public class FAtlasElement
{
    public string name;
    public FAtlas atlas;
    public Vector2 sourcePixelSize;
    public Rect sourceRect;
    public Rect uvRect;
}

public class FTextParams
{
}

public class FCharInfo
{
    public int charID;
    public string letter;
    public float x;
    public float y;
    public float width;
    public float height;
    public float offsetX;
    public float offsetY;
    public float xadvance;
    public int page;
    public Rect uvRect;
    public Vector2 uvTopLeft;
    public Vector2 uvTopRight;
    public Vector2 uvBottomRight;
    public Vector2 uvBottomLeft;
}

public class FKerningInfo
{
    public int first;
    public int second;
    public float amount;
}

public class FFont
{
    public string name;
    public FAtlasElement _element;
    public string _configPath;
    public Dictionary<uint, FCharInfo> _charInfosByID;
    public FCharInfo[] _charInfos;
    public FKerningInfo[] _kerningInfos;
    public int _kerningCount;
    public float _lineHeight;
    public int _configWidth;
    public float _configRatio;
    public float _maxCharWidth;

    public FFont(string name, FAtlasElement element, string configPath, float offsetX, float offsetY, FTextParams textParams, float fontScale)
    {
        this.name = name;
        _element = element;
        _configPath = configPath;
        // offsetX, offsetY and textParams are dropped here, unlike Futile, which keeps them on the
        // font.
        LoadAndParseConfigFile(fontScale);
    }

    // The stock parser reads the config only as a Unity resource. Kept out of inlining so that a
    // detour of it is reached from the constructor.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LoadAndParseConfigFile(float fontScale)
    {
        // Nothing is packed as a Unity resource here, so the stock parser always finds no config.
        if (Resources.Load(_configPath, typeof(TextAsset)) == null)
        {
            throw new FutileException("Couldn't find font config file " + _configPath);
        }
    }
}

public class FLabel
{
    public FFont font;
    public string text;
    public float x;
    public float y;
    public float anchorX;
    public float scale = 1f;
    public Color color;
    public float alpha = 1f;

    public FLabel(string fontName, string text)
    {
        font = Futile.atlasManager.GetFontWithName(fontName);
        this.text = text;
    }
}

public class FContainer
{
    public List<FLabel> children = new List<FLabel>();

    public void AddChild(FLabel node)
    {
        // A label that is already a child is added a second time, unlike Futile, which moves it to
        // the top instead.
        children.Add(node);
    }
}
