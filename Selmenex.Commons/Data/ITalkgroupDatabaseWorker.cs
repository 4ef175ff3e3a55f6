/*
 * Declares talkgroup storage: talkgroups and their member endpoints are addressed by talkgroup
 * name, and a separate blocked list is addressed by endpoint id. The queries come in online and
 * all-member variants at three levels, namely agencies as INavigationNode lists, endpoints, and
 * endpoints within one agency, each sorted by its own order-by type.
 */
using Selmenex.Commons.Dao;
using Selmenex.Commons.Http.Message;
using System.Collections.Generic;

namespace Selmenex.Commons.Data {
  public interface ITalkgroupDatabaseWorker {
    void GetTableClasses(List<string> sqlStatements);
    void cleanUpTalkgroupTables();
    void clearManagedTalkgroups();
    void updateTalkgroup(Talkgroup talkgroup);
    /// <summary>
    /// This updateEndpoint takes the talkgroup name beside the TalkgroupEndpoint, matching
    /// talkgroup_endpoint's own talkgroup_name column; updateBlockedEndpoint takes no talkgroup.
    /// </summary>
    void updateEndpoint(string talkgroupName, TalkgroupEndpoint endpoint);
    void updateBlockedEndpoint(TalkgroupEndpoint endpoint);
    void deleteTalkgroup(string talkgroupName);
    void deleteTalkgroupEndpoint(string talkgroupName, string endpointId);
    void deleteBlockedEndpoint(string endpointId);

    /// <summary>
    /// Blocked endpoints are read back as Endpoint, even though they are written from a
    /// TalkgroupEndpoint.
    /// </summary>
    List<Endpoint> getBlockedEndpoints(BlockedEndpointOrderBy orderBy);
    Talkgroup getTalkgroup(string talkgroupName);
    List<Talkgroup> getTalkgroups(TalkgroupOrderBy orderBy);
    List<Talkgroup> getAdhocTalkgroups(TalkgroupOrderBy orderBy);
    List<Talkgroup> getManagedTalkgroupsEndpointIsPartOf(string endpointId, TalkgroupOrderBy orderBy);

    List<INavigationNode> getOnlineAgenciesInTalkgroup(string talkgroupName, TalkgroupEndpointOrderBy orderBy);
    List<Endpoint> getOnlineEndpointsInTalkgroup(string talkgroupName, TalkgroupEndpointOrderBy orderBy);

    List<Endpoint> getOnlineEndpointsInAgencyInTalkgroup(string talkgroupName, string agency, TalkgroupEndpointOrderBy orderBy);
    List<INavigationNode> getAllAgenciesInTalkgroup(string talkgroupName, TalkgroupEndpointOrderBy orderBy);
    List<Endpoint> getAllEndpointsInTalkgroup(string talkgroupName, TalkgroupEndpointOrderBy orderBy);
    List<Endpoint> getAllEndpointsInAgencyInTalkgroup(string talkgroupName, string agency, TalkgroupEndpointOrderBy orderBy);
  }
}
