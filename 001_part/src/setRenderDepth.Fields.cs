public partial class setRenderDepth
{
    /// <summary>
    /// Render queue given to this object's material at Start.
    /// </summary>
    public int thisDepth;
}
