namespace ZalleDex.Controls.CustomLabel
{
    /// <summary>
    /// Different IconPositions.
    /// </summary>
    public enum IconPosition
    {
        /// <summary>
        /// The no icon.
        /// </summary>
        None,

        /// <summary>
        /// The edit icon on the left.
        /// </summary>
        EditLeft,

        /// <summary>
        /// The edit icon on the right.
        /// </summary>
        EditRight,

        /// <summary>
        /// The edit icon and the delete icon on the right.
        /// </summary>
        EditDeleteRight
    }
}
