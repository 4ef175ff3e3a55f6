/*
 * Declares endpoint storage: GetTableClasses works on a caller's List of SQL statements instead of
 * returning one, updates and deletes take a whole Endpoint, and lookups go by id, agency, type or
 * both. Most queries take an EndpointFilter and an EndpointOrderBy, and agency-level results come
 * back as INavigationNode lists, while endpoint results are Endpoint lists.
 */
using Selmenex.Commons.Dao;
using System.Collections.Generic;

namespace Selmenex.Commons.Data {
  public interface IEndpointDatabaseWorker {
    void GetTableClasses(List<string> sqlStatements);
    void cleanUpEndpointTables();
    void updateEndpoint(Endpoint endpoint);
    void deleteEndpoint(Endpoint endpoint);
    Endpoint findEndpoint(string endpointId);
    List<Endpoint> findEndpointsByAgency(string agency, EndpointFilter filter, EndpointOrderBy orderBy);
    List<Endpoint> findEndpointsByType(Endpoint.EType type, EndpointFilter filter, EndpointOrderBy orderBy);
    List<Endpoint> findEndpointsByAgencyAndType(string agency, Endpoint.EType type, EndpointFilter filter, EndpointOrderBy orderBy);
    List<INavigationNode> findAllAgencies(EndpointFilter filter, EndpointOrderBy orderBy);
    List<INavigationNode> findAllAgenciesWithType(Endpoint.EType type, EndpointFilter filter, EndpointOrderBy orderBy);
    List<Endpoint> findAllEndpoints(EndpointFilter filter, EndpointOrderBy orderBy);

    /// <summary>
    /// The advanced searches take lists of search texts and icon ids in place of an EndpointFilter;
    /// the agency search returns navigation nodes, and the per-agency search returns endpoints.
    /// </summary>
    List<INavigationNode> advancedSearchAgencies(List<string> textSearch, List<string> iconId, EndpointOrderBy orderBy);
    List<Endpoint> advancedSearchEndpointsInAgency(string agencyName, List<string> iconId, EndpointOrderBy orderBy);
  }
}
