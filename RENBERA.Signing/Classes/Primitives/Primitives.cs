namespace RENBERA.Signing.Classes.Primitives
{
    /// <summary>
    /// Rozměr (mm nebo body PDF).
    /// </summary>
    public struct Dimension_TD
    {
        /// <summary>
        /// The type does not fix the unit. Callers must not mix mm and PDF points (1 pt = 1/72 in,
        /// about 0.353 mm).
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }

        public Dimension_TD(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Obdélník: posun a rozměr.
    /// </summary>
    public struct Area_TD
    {
        /// <summary>
        /// The offset is the rectangle's origin; Width and Height extend from it.
        /// </summary>
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Area_TD(double offset_X, double offset_Y, double width, double height)
        {
            OffsetX = offset_X;
            OffsetY = offset_Y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// A position given as an offset, with the same unit rules as Dimension_TD.
    /// </summary>
    public struct Point_TD
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public Point_TD(double offsetX, double offsetY)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
        }
    }

    /// <summary>
    /// Obdélník obsazený podpisem, OffsetX2/OffsetY2 jsou pravý/horní okraj.
    /// </summary>
    public struct VisibleRectangleD
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// These edges are derived, not stored. Example: OffsetX 10 and Width 50 give OffsetX2 60,
        /// so changing Width moves the right edge.
        /// </summary>
        public double OffsetX2 { get => OffsetX + Width; }
        public double OffsetY2 { get => OffsetY + Height; }

        public VisibleRectangleD(double offsetX, double offsetY, double width, double height)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            Width = width;
            Height = height;
        }
    }
}
