/*
 * Platform service contract for camera capture, camera and storage permission checks, and fetching
 * the current location as a Lat_Long.
 */
using System.Threading.Tasks;

namespace ProjectHorizonKiosk.DependencyInterfaces
{
    public interface IOpenCameraGetImage
    {
        Task<string> OpenCameraGetImage();
        Task<bool> CheckCameraPermissionAsync();
        Task<bool> CheckStoragePermissionAsync();

        Task <ProjectHorizonKiosk.DataModels.Lat_Long> GetLat_LongAsync();
    }
}
