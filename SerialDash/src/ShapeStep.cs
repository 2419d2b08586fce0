namespace SerialDash
{
    /// <summary>
    /// One point of a shape's path on a graphic LCD; DrawShape joins successive points with lines.
    /// </summary>
    public class ShapeStep
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}
