using System.Threading.Tasks;
using ProjectHorizonKiosk.DataModels;

namespace ProjectHorizonKiosk.Droid
{
    /// <summary>
    /// What the platform services ask of the running activity.
    /// </summary>
    public interface IMainActivityInterface
    {
        /// <summary>
        /// The last location fix, null until one arrives; starts updates when they are not running.
        /// </summary>
        Task<Lat_Long> GetLocationUpdates();
    }
}
