/// <summary>
/// Mutable pair of integer coordinates X and Y, set by the constructor.
/// </summary>
struct Point2 {
    public int X;
    public int Y;
    public Point2(int x, int y, int z) {
        X = x;
        Y = y;
    }
}
