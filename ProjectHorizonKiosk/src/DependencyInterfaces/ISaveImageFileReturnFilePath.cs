/*
 * Contract for saving image bytes under a new file name, returning a string, and opening a file
 * stream by absolute path.
 */
using System;
using System.Threading.Tasks;

namespace ProjectHorizonKiosk.DependencyInterfaces
{
    public interface ISaveImageFileReturnFilePath
    {
        Task<string> SaveImageFileAsync(Byte[] imagebytes, string NewFileName);
        Task<System.IO.FileStream> GetImageFileStream(string AbsoluteFilePath);
    }
}
