namespace ZalleDex
{
    /// <summary>
    ///  Type of shape.
    /// </summary>
    public enum ShapeType
    {
        /// <summary>
        /// The box.
        /// </summary>
        Box,

        /// <summary>
        /// The circle.
        /// </summary>
        Circle,

        /// <summary>
        /// The indicator.
        /// </summary>
        CircleIndicator
    }
}
