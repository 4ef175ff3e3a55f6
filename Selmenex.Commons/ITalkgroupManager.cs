/*
 * Declares talkgroup operations for callers: queries return lists directly, while every change
 * method returns void and takes an ITalkgroupCompletionListener, so its outcome can only come back
 * through onSuccess or onFailure. The membership queries mirror those of ITalkgroupDatabaseWorker
 * but take a Talkgroup object where the worker takes a talkgroup name. Changes cover the ad hoc
 * talkgroup lifecycle, adding and removing members, unblocking, and refreshing managed talkgroups.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Http.Message;
using Selmenex.Commons.Session;
using System.Collections.Generic;

namespace Selmenex.Commons {
  public interface ITalkgroupManager {
    List<Talkgroup> getAdhocTalkgroups(TalkgroupOrderBy orderBy);
    List<Talkgroup> getManagedTalkgroups(TalkgroupOrderBy orderBy);
    List<Talkgroup> getAllTalkgroups(TalkgroupOrderBy orderBy);

    List<INavigationNode> getOnlineAgenciesInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy);
    List<Endpoint> getOnlineEndpointsInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy);
    List<Endpoint> getOnlineEndpointsInAgencyInTalkgroup(Talkgroup talkgroup, string agency, TalkgroupEndpointOrderBy orderBy);
    List<Endpoint> getAllEndpointsInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy);
    List<INavigationNode> getAllAgenciesInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy);
    List<Endpoint> getAllEndpointsInAgencyInTalkgroup(Talkgroup talkgroup, string agency, TalkgroupEndpointOrderBy orderBy);

    /// <summary>
    /// createAdhoc takes only a name, whereas the other ad hoc changes take an existing Talkgroup,
    /// except takeAllAdhocOffline, which takes no talkgroup at all.
    /// </summary>
    void createAdhoc(string adhocName, ITalkgroupCompletionListener listener);
    void deleteAdhoc(Talkgroup talkgroup, ITalkgroupCompletionListener listener);
    void takeAllAdhocOffline(ITalkgroupCompletionListener listener);
    void takeAdhocOffline(Talkgroup talkgroup, ITalkgroupCompletionListener listener);
    void takeAdhocOnline(Talkgroup talkgroup, ITalkgroupCompletionListener listener);

    void addMember(Endpoint endpoint, Talkgroup talkgroup, ITalkgroupCompletionListener listener);
    /// <summary>
    /// This overload takes an Incident in place of a Talkgroup, so addMember covers both targets
    /// under one name.
    /// </summary>
    void addMember(Endpoint endpoint, Incident incident, ITalkgroupCompletionListener listener);
    void addMembers(List<Endpoint> endpoints, Talkgroup talkgroup, ITalkgroupCompletionListener listener);
    /// <summary>
    /// removeMember accepts either a TalkgroupEndpoint, as the database worker stores, or a plain
    /// Endpoint.
    /// </summary>
    void removeMember(Talkgroup talkgroup, TalkgroupEndpoint endpoint, ITalkgroupCompletionListener listener);
    void removeMember(Talkgroup talkgroup, Endpoint endpoint, ITalkgroupCompletionListener listener);

    /// <summary>
    /// Blocked endpoints are listed here and released through unBlockEndpoint; this interface
    /// declares no method that adds a block.
    /// </summary>
    List<Endpoint> findBlockedEndpoints(BlockedEndpointOrderBy orderBy);
    void unBlockEndpoint(Endpoint endpoint, ITalkgroupCompletionListener listener);

    void refreshManagedTalkgroups(ITalkgroupCompletionListener listener);
  }
}
