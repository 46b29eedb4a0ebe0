/*
 * Declares storage for RingToneMapping entries, each call wrapped in a Result. It can add or
 * update a mapping, delete one by mapping or by call number, read all of them as a read-only
 * collection, or read the mapping for a single number.
 */
namespace Tallavel.Access.DomainLogic.Services.RingToneMappingStorageService;

using System.Collections.Generic;

using Handler.AudioReplayHandler;
using Miscellaneous;

public interface IRingToneMappingStorageService {

    void Initialize();

    Result AddOrUpdateMapping(RingToneMapping mapping);

    Result DeleteMapping(RingToneMapping mapping);

    Result DeleteMapping(string callNumber);

    Result<IReadOnlyCollection<RingToneMapping>> ReadMappings();

    Result<RingToneMapping> ReadMappingForNumber(string callNumber);
}
