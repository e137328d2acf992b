// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture): they keep what the scripts set and draw nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color { get; set; } = Color.white;

    public int depth { get; set; }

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
    public string spriteName { get; set; }
}

public class UITexture : UIWidget
{
    public Texture mainTexture { get; set; }
}
