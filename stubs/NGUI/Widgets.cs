// Small working replacement of NGUI's widgets (UIRect, UIWidget, UILabel, UISprite, UITexture, UIFont,
// UIPanel): they hold what the game sets on them; nothing is drawn. Backing fields are [SerializeField]
// so Instantiate copies them, as Unity does with NGUI's.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    [SerializeField] Color _color = Color.white;
    [SerializeField] int _width = 100;
    [SerializeField] int _height = 100;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public override float alpha
    {
        get { return _color.a; }
        set { _color.a = value; }
    }

    public int width
    {
        get { return _width; }
        set { _width = value; }
    }

    public int height
    {
        get { return _height; }
        set { _height = value; }
    }

    // Sizing to the sprite's pixels needs an atlas; there is none here.
    public virtual void MakePixelPerfect()
    {
    }
}

public class UILabel : UIWidget
{
    // Labels share one font asset unless given another, as they would share a bitmap font.
    static readonly UIFont _sharedFont = new UIFont();
    [SerializeField] string _text = "";
    [SerializeField] UIFont _font;

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; }
    }

    public UIFont bitmapFont
    {
        get { return _font ?? _sharedFont; }
        set { _font = value; }
    }
}

public class UISprite : UIWidget
{
    [SerializeField] string _spriteName;

    public string spriteName
    {
        get { return _spriteName; }
        set { _spriteName = value; }
    }
}

public class UITexture : UIWidget
{
    [SerializeField] Texture _texture;

    public Texture mainTexture
    {
        get { return _texture; }
        set { _texture = value; }
    }
}

// A font asset; only its size is kept. A plain class, since nothing looks it up as a component.
public class UIFont
{
    public int defaultSize { get; set; } = 16;
}

public class UIPanel : UIRect
{
    [SerializeField] float _alpha = 1f;
    // Clip rect size in the panel's local units, centred on the panel's position.
    public Vector2 clipSize = new Vector2(400f, 600f);

    public override float alpha
    {
        get { return _alpha; }
        set { _alpha = Mathf.Clamp01(value); }
    }

    // Midpoints of the clip rect's left, top, right and bottom edges, in relativeTo's local space.
    public Vector3[] GetSides(Transform relativeTo)
    {
        float w = clipSize.x * 0.5f, h = clipSize.y * 0.5f;
        Vector3[] sides =
        {
            new Vector3(-w, 0f, 0f), new Vector3(0f, h, 0f), new Vector3(w, 0f, 0f), new Vector3(0f, -h, 0f)
        };
        for (int i = 0; i < 4; i++)
        {
            sides[i] = transform.TransformPoint(sides[i]);
            if (relativeTo != null)
                sides[i] = relativeTo.InverseTransformPoint(sides[i]);
        }
        return sides;
    }
}
