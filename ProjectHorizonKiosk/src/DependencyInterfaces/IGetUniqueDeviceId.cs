/*
 * Platform service contract that pairs an async device-id lookup with starting a slideshow from a
 * list of image strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ProjectHorizonKiosk.DependencyInterfaces
{
    public interface IGetUniqueDeviceId
    {
        Task<string> GetDeviceId();
        void StartSlideShow(List<string> images_list);
    }
}
