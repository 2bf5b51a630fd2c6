namespace ZalleDex
{
    /// <summary>
    /// From image sources.
    /// </summary>
    public enum FromImageSource
    {
        /// <summary>
        /// The from file.
        /// </summary>
        FromFile,

        /// <summary>
        /// From resource.
        /// </summary>
        FromResource,
    }       
}
