/*
 * Declares a single awaitable operation that starts reporting positions.
 */
using System.Threading.Tasks;

namespace MiteRia.Model.Interface
{
    public interface IAVLReportingModel
    {
        Task StartReportingPositions();
    }
}
