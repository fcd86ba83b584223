/*
 * Twelve grab positions numbered zero to eleven: None, the four sides, the four corners, then
 * Vertex, Edge and Inside.
 */
namespace Dorvoza
{
    public enum GrabStatus
    {
        None = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
        Left = 4,
        TopLeft = 5,
        TopRight = 6,
        BottomRight = 7,
        BottomLeft = 8,
        Vertex = 9,
        Edge = 10,
        Inside = 11,
    }
}
