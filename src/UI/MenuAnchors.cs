namespace LucillesJourney.UI
{
    // Serializable anchor data for the menu and ending backdrops, given in
    // pixel positions of the source art.

    /// <summary>A pixel position in the source image, origin top-left.</summary>
    [System.Serializable]
    public class AnchorPoint
    {
        /// <summary>
        /// y grows downward because the origin is top-left.
        /// </summary>
        public int x;
        public int y;
    }

    /// <summary>A pixel region in the source image.</summary>
    [System.Serializable]
    public class AnchorRect
    {
        public int x;
        public int y;
        public int w;
        public int h;
    }

    /// <summary>A bird's start and end in image pixels.</summary>
    [System.Serializable]
    public class BirdPath
    {
        public int x0;
        public int y0;
        public int x1;
        public int y1;
    }

    [System.Serializable]
    public class MenuAnchorData
    {
        public int title_x;
        public int title_y;
        public AnchorPoint[] windowGlow = new AnchorPoint[0];
        /// <summary>
        /// Defaults apply when the data does not set these fields.
        /// </summary>
        public AnchorPoint chimney = new AnchorPoint { x = 330, y = 110 };
        public AnchorRect fireflyRect = new AnchorRect { x = 20, y = 130, w = 400, h = 70 };
    }

    [System.Serializable]
    public class EndingAnchorData
    {
        public int figuresX = 224;
        public int figuresY = 200;
        public int sunStartX = 192;
        public int sunStartY = 130;
        /// <summary>
        /// The end y is smaller than the start y, so the sun rises on screen.
        /// </summary>
        public int sunEndY = 90;
        public AnchorRect dustRect = new AnchorRect { x = 0, y = 60, w = 384, h = 150 };
        /// <summary>
        /// x0 is negative, so the bird can begin left of the image edge.
        /// </summary>
        public BirdPath birdPath = new BirdPath { x0 = -10, y0 = 70, x1 = 394, y1 = 40 };
    }

    [System.Serializable]
    public class MenuAnchorFile
    {
        /// <summary>
        /// Both sections default to non-null, so readers never find them missing.
        /// </summary>
        public MenuAnchorData menu = new MenuAnchorData();
        public EndingAnchorData ending = new EndingAnchorData();
    }
}
