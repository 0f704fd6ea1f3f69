namespace GameLib
{
    /// <summary>
    /// Marks a scene that draws its own pointer: while it is the top scene, the engine skips
    /// _DrawAfterStack, where the application draws its cursor.
    /// </summary>
    public interface INeedToHideCursor
    {
    }
}
