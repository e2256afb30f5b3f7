/*
 * A stream and a file name go in, and a bool reports the outcome.
 */
using System.IO;

namespace Lanrinex.Services.Interfaces
{
    public interface IImageEditorSave
    {
        bool SelectDirectory(Stream stream, string FileName);
    }
}
