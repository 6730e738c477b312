// TEMPORARY placeholders (to be replaced by the rendering helper)
namespace UnityEngine
{
    public class Texture : Object { public virtual int width { get; set; } public virtual int height { get; set; } }
    public class Texture2D : Texture { }
    public sealed class Sprite : Object { public Rect rect { get; internal set; } public Texture2D texture { get; internal set; } }
}
