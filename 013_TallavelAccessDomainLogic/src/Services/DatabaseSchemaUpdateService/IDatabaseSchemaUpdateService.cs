/*
 * Declares a check for whether the database schema needs an update, and a call that runs the
 * update and returns a Result.
 */
namespace Tallavel.Access.DomainLogic.Services.DatabaseSchemaUpdateService;

using Miscellaneous;

public interface IDatabaseSchemaUpdateService {

    bool CheckIsUpdateRequired();

    Result UpdateDatabaseSchema();
}
