/*
 * Contract for stored camera information: cameras are added in batches, all are deleted at once,
 * and one is fetched by id.
 */
using Tallavel.Access.BusinessLogic.Services.Entities;

namespace Tallavel.Access.BusinessLogic.Services
{
    internal interface ICameraInfoRepositoryService
    {
        string CurrentOwner { get; }

        void AddCameraInfo(RepositoryCameraInfo[] cameras);

        void DeleteAllCameraInfos();

        RepositoryCameraInfo GetCameraInfo(string id);
    }
}
