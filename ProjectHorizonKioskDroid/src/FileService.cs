/*
 * Writes and reopens image files in the folder that the activity's FilesDir names, on behalf of
 * the shared code through Xamarin.Forms' DependencyService.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ProjectHorizonKiosk.DependencyInterfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ProjectHorizonKiosk.Droid.FileService))]
namespace ProjectHorizonKiosk.Droid
{
    /// <summary>
    /// Image files in the app's files folder.
    /// </summary>
    public class FileService : ISaveImageFileReturnFilePath
    {
        public async Task<string> SaveImageFileAsync(Byte[] imagebytes, string NewFileName)
        {
            // NewFileName is used as given, and File.Create truncates any file that already has
            // that name.
            string path = Path.Combine(GlobalClass.Activity.FilesDir.AbsolutePath, NewFileName);
            using (FileStream file = File.Create(path))
                await file.WriteAsync(imagebytes, 0, imagebytes.Length);
            return path;
        }

        /// <summary>
        /// Null when the file is missing.
        /// </summary>
        public Task<FileStream> GetImageFileStream(string AbsoluteFilePath)
        {
            // The caller owns the open stream and must dispose of it.
            return Task.FromResult(File.Exists(AbsoluteFilePath) ? File.OpenRead(AbsoluteFilePath) : null);
        }
    }
}
