namespace SerialDash
{
    /// <summary>
    /// One character of a matrix font: a column of pixels per byte, bit 0 at the top.
    /// </summary>
    public class MatrixChar
    {
        public byte[] Columns { get; set; }
    }
}
