/*
 * Combines schema upkeep from IDatabaseSchema with a version string, a factory for new
 * connections, and getters for the endpoint, incident and talkgroup workers.
 */
using Selmenex.Commons.Dao.Impl;
using Selmenex.Commons.Data;

namespace Selmenex.Commons.Dao {
  public interface IDatabase : IDatabaseSchema {
    string Version { get; }

    IDatabaseConnection GetNewConnection();
    IEndpointDatabaseWorker getEndpointDatabaseWorker();
    IIncidentDatabaseWorker getIncidentDatabaseWorker();
    ITalkgroupDatabaseWorker getTalkgroupDatabaseWorker();
  }
}
