/*
 * Contract for stored ringtone mappings: read the whole list, save a full list, or add, update and
 * remove one mapping at a time.
 */
using System.Collections.Generic;
using Tallavel.Access.BusinessLogic.AudioHandling;

namespace Tallavel.Access.BusinessLogic.Services
{
    internal interface IRingtoneRepositoryService
    {
        IList<RingtoneMappingViewModel> GetRingtoneMappings();

        void SaveRingtoneMappings(List<RingtoneMappingViewModel> mappingList);

        void RemoveMapping(RingtoneMappingViewModel mapping);

        void AddMapping(RingtoneMappingViewModel mapping);

        void UpdateMapping(RingtoneMappingViewModel mapping);
    }
}
