// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture): they keep what the scripts set and draw nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    private Color widgetColor = Color.white;
    private int widgetDepth;

    public Color color
    {
        get { return widgetColor; }
        set { widgetColor = value; }
    }

    public int depth
    {
        get { return widgetDepth; }
        set { widgetDepth = value; }
    }

    public virtual void MakePixelPerfect()
    {
    }
}

public class UILabel : UIWidget
{
    private string labelText = "";

    public string text
    {
        get { return labelText; }
        set { labelText = value ?? ""; }
    }
}

public class UISprite : UIWidget
{
    private string sprite;

    public string spriteName
    {
        get { return sprite; }
        set { sprite = value; }
    }
}

public class UITexture : UIWidget
{
    private Texture texture;

    public Texture mainTexture
    {
        get { return texture; }
        set { texture = value; }
    }
}
