/*
 * Declares operations that each platform must implement: closing the app, scaling font sizes,
 * showing documents, saving and reading files, and giving the version.
 */
using System.IO;
using System.Threading.Tasks;

namespace ZalleDex.Interfaces
{
    public interface IMethodsPlatforms
    {
        void CloseApp();
        double GetFontSize(double fontSize);
        void ShowDocumentFile(string filename, string mimeType);

        Task Save(string fileName, MemoryStream stream);

        string Read(string fileName);
        string GetVersion();
    }
}
