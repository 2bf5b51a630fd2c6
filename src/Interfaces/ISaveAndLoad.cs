using System.IO;
using System.Threading.Tasks;

namespace ZalleDex.Interfaces
{
    /// <summary>
    /// Save and load interface.
    /// </summary>
    public interface ISaveAndLoad
    {
        /// <summary>
        /// Saves the specified filename.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="contentType">a string with the content type</param>
        /// <param name="stream">The memory data stream.</param>
        /// <returns>save</returns>
        Task Save(string filename, string contentType, MemoryStream stream);
    }
}
