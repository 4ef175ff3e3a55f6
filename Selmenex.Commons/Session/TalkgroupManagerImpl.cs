/*
 * Manages talkgroups for the session's endpoint by pairing calls on the TIM connection with
 * updates to the session's local talkgroup database. init fills that database from the TIM with
 * the talkgroups this endpoint created, all MANAGED talkgroups with their members, and the
 * endpoints this endpoint has blocked. The query methods read only the local database. Most change
 * methods validate the session and their arguments synchronously, throwing SessionException to the
 * caller. They then queue work on the thread pool, which calls the TIM first, updates the cache
 * only after that call returns, and reports to the optional ITalkgroupCompletionListener on that
 * worker thread.
 */
using Selmenex.Commons.Data;
using System.Collections.Generic;
using Selmenex.Commons.Http.Message;
using Selmenex.Commons.Service;
using Selmenex.Commons.Dao;
using System.Threading;
using System;
using System.Text.RegularExpressions;

namespace Selmenex.Commons.Session
{
    class TalkgroupManagerImpl : ITalkgroupManager
    {
        IInternalSession mSession;

        /// <summary>
        /// The cast requires the session to implement IInternalSession; any other IEPSession throws
        /// InvalidCastException here.
        /// </summary>
        internal TalkgroupManagerImpl(IEPSession session)
        {
            mSession = (IInternalSession)session;
        }

        /// <summary>
        /// Any failure, whether from the TIM or the database, is wrapped in a ServiceException and
        /// thrown, and whatever was written before the failure remains in the cache.
        /// </summary>
        internal void init()
        {
            try
            {
                // The two lists are concatenated without removing duplicates, so a talkgroup this
                // endpoint created that is also MANAGED is fetched and written twice.
                List<string> talkgroups = mSession.ApiConnection.getTimConnection().getTalkgroupsByCreator(mSession.SessionData.EndpointId);
                talkgroups.AddRange(mSession.ApiConnection.getTimConnection().getAllTalkgroupsWithType("MANAGED"));
                updateTalkgroupDatabase(talkgroups);

                // Update blocked endpoints
                List<TalkgroupEndpoint> blockEndpoints = mSession.ApiConnection.getTimConnection().getBlockedEndpoints(mSession.SessionData.EndpointId);
                // Each blocked endpoint returned by the TIM is written to the cache; this loop
                // deletes nothing.
                foreach(TalkgroupEndpoint e in blockEndpoints)
                {
                    mSession.Database.getTalkgroupDatabaseWorker().updateBlockedEndpoint(e);
                }
            }
            catch (Exception e)
            {
                throw new ServiceException("Error initializing TIM interface for adhoc management", e);
            }
        }

        internal void shutdown()
        {
        }

        public List<Talkgroup> getAdhocTalkgroups(TalkgroupOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getAdhocTalkgroups(orderBy);
        }

        public List<Talkgroup> getManagedTalkgroups(TalkgroupOrderBy orderBy)
        {
            // Unlike getAllTalkgroups, this returns only managed talkgroups that include this
            // session's endpoint.
            return mSession.Database.getTalkgroupDatabaseWorker().getManagedTalkgroupsEndpointIsPartOf(mSession.SessionData.EndpointId, orderBy);
        }

        public List<Talkgroup> getAllTalkgroups(TalkgroupOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getTalkgroups(orderBy);
        }

        public List<INavigationNode> getOnlineAgenciesInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy)
        {
            // This query and the ones below pass only talkgroup.Name to the database worker, so a
            // Talkgroup carrying just a name is enough.
            return mSession.Database.getTalkgroupDatabaseWorker().getOnlineAgenciesInTalkgroup(talkgroup.Name, orderBy);
        }

        public List<Endpoint> getOnlineEndpointsInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getOnlineEndpointsInTalkgroup(talkgroup.Name, orderBy);
        }


        public List<Endpoint> getOnlineEndpointsInAgencyInTalkgroup(Talkgroup talkgroup, string agency, TalkgroupEndpointOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getOnlineEndpointsInAgencyInTalkgroup(talkgroup.Name, agency, orderBy);
        }


        public List<Endpoint> getAllEndpointsInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getAllEndpointsInTalkgroup(talkgroup.Name, orderBy);
        }


        public List<INavigationNode> getAllAgenciesInTalkgroup(Talkgroup talkgroup, TalkgroupEndpointOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getAllAgenciesInTalkgroup(talkgroup.Name, orderBy);
        }


        public List<Endpoint> getAllEndpointsInAgencyInTalkgroup(Talkgroup talkgroup, string agency, TalkgroupEndpointOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getAllEndpointsInAgencyInTalkgroup(talkgroup.Name, agency, orderBy);
        }

        /// <summary>
        /// Returns at once, and the listener receives the result on a thread-pool thread.
        /// </summary>
        public void refreshManagedTalkgroups(ITalkgroupCompletionListener listener)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // The cache's managed talkgroups are cleared first, so the refill below starts
                    // from no managed entries.
                    mSession.Database.getTalkgroupDatabaseWorker().clearManagedTalkgroups();

                    List<string> talkgroups = mSession.ApiConnection.getTimConnection().getAllTalkgroupsWithType("MANAGED");
                    updateTalkgroupDatabase(talkgroups);

                    sendOnSuccess(listener);
                }
                catch(Exception e)
                {
                    // Every exception type is caught here, so a database error also reaches
                    // onFailure.
                    sendOnFailure(listener, new SessionException("Error refreshing managed talkgroups!", e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }


        public void createAdhoc(String adhocName, ITalkgroupCompletionListener listener)
        {
            validateTeamSession();

            // The name is checked before any work is queued. It must start with an ASCII letter or
            // digit and continue with letters, digits or the other listed characters; for example,
            // "Ops2" and "a_b.c" pass, while "_ops" and an empty string throw INVALID_NAME.
            if (string.IsNullOrEmpty(adhocName) || !new Regex("^[a-z0-9A-Z]+[_.a-z0-9A-Z- ]*$").IsMatch(adhocName))
            {
                throw new SessionException("Invalid talkgroup name: " + adhocName, SessionException.ExceptionType.INVALID_NAME);
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    string endpointId = mSession.SessionData.EndpointId;
                    TimConnection timConnection = mSession.ApiConnection.getTimConnection();

                    // Create the talkgroup and become a member
                    timConnection.createTalkgroup(endpointId, "ADHOC", adhocName);
                    // The creator joins its own new talkgroup with false as the third argument,
                    // whereas the member-adding paths pass true for every endpoint type except
                    // IWS.
                    timConnection.addTalkgroupMember(endpointId, adhocName, false);

                    // The cached entry mirrors what was just created: the ADHOC type, this
                    // endpoint as creator, and Active set to false.
                    Talkgroup talkgroup = new Talkgroup() { Name=adhocName, Type=Incident.EType.TALKGROUP_ADHOC, Creator=mSession.SessionData.EndpointId, Active=false };
                    mSession.Database.getTalkgroupDatabaseWorker().updateTalkgroup(talkgroup);

                    TalkgroupEndpoint endpoint = new TalkgroupEndpoint() { EndpointId=mSession.SessionData.EndpointId, Agency=mSession.SessionData.Agency, EndpointName=mSession.SessionData.Name };
                    mSession.Database.getTalkgroupDatabaseWorker().updateEndpoint(adhocName, endpoint);

                    sendOnSuccess(listener);
                }
                catch(ServiceException e)
                {
                    // If createTalkgroup returned and a later step threw a ServiceException, the
                    // listener still gets onFailure even though the TIM already holds the
                    // talkgroup.
                    sendOnFailure(listener, new SessionException("Unable to create " + adhocName, e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }


        public void deleteAdhoc(Talkgroup talkgroup, ITalkgroupCompletionListener listener)
        {
            // Checks run in this order: role, then null, then ownership, which looks the talkgroup
            // up in the local cache by name and requires this endpoint to be its creator.
            validateTeamSession();
            validateTalkgroup(talkgroup);
            validateTalkgroupOwnership(talkgroup.Name);

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // The TIM deletion comes first, and the cached copy is removed only after that
                    // call returns.
                    mSession.ApiConnection.getTimConnection().deleteTalkgroup(talkgroup.Name);
                    mSession.Database.getTalkgroupDatabaseWorker().deleteTalkgroup(talkgroup.Name);

                    sendOnSuccess(listener);
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Couldn't delete " + talkgroup.Name, e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }


        public void takeAllAdhocOffline(ITalkgroupCompletionListener listener)
        {
            validateTeamSession();

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    if (mSession.SessionData != null)
                    {
                        // One TIM call covers all of this endpoint's talkgroups, and the loop then
                        // marks each cached adhoc talkgroup inactive.
                        mSession.ApiConnection.getTimConnection().takeAllTalkgroupsOffline(mSession.SessionData.EndpointId);

                        List<Talkgroup> talkgroups = mSession.Database?.getTalkgroupDatabaseWorker().getAdhocTalkgroups(null);
                        if (talkgroups != null)
                        {
                            foreach (Talkgroup talkgroup in talkgroups)
                            {
                                talkgroup.Active = false;
                                mSession?.Database?.getTalkgroupDatabaseWorker()?.updateTalkgroup(talkgroup);
                            }

                            sendOnSuccess(listener);
                        }
                    }
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Unable to take all talkgroups offline", e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }


        public void takeAdhocOffline(Talkgroup talkgroup, ITalkgroupCompletionListener listener)
        {
            validateTeamSession();
            validateTalkgroup(talkgroup);
            validateTalkgroupOwnership(talkgroup.Name);


            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    mSession.ApiConnection.getTimConnection().takeSpecificTalkgroupOffline(talkgroup.Name);

                    // This sets Active on the caller's own Talkgroup object, on the worker thread,
                    // before writing it to the cache.
                    talkgroup.Active = false;
                    mSession.Database.getTalkgroupDatabaseWorker().updateTalkgroup(talkgroup);

                    sendOnSuccess(listener);
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Unable to take " + talkgroup.Name + " offline", e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }


        public void takeAdhocOnline(Talkgroup talkgroup, ITalkgroupCompletionListener listener)
        {
            validateTeamSession();
            validateTalkgroup(talkgroup);
            validateTalkgroupOwnership(talkgroup.Name);

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    mSession.ApiConnection.getTimConnection().takeSpecificTalkgroupOnline(talkgroup.Name);

                    talkgroup.Active = true;
                    mSession.Database.getTalkgroupDatabaseWorker().updateTalkgroup(talkgroup);

                    sendOnSuccess(listener);
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Unable to put " + talkgroup.Name + " online", e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }

        public void addMember(Endpoint endpoint, Talkgroup talkgroup, ITalkgroupCompletionListener listener)
        {
            validateTalkgroup(talkgroup);
            validateTalkgroupOwnership(talkgroup.Name);

            // The talkgroup and ownership checks happen here, and the private overload then checks
            // the role and endpoint before queuing.
            addMember(endpoint, talkgroup.Name, listener);
        }

        public void addMember(Endpoint endpoint, Incident incident, ITalkgroupCompletionListener listener)
        {
            validateTalkgroup(incident);
            validateTalkgroupOwnership(incident.IncidentNetName);

            // An Incident is handled like a talkgroup: its IncidentNetName must name a cached
            // talkgroup created by this endpoint.
            addMember(endpoint, incident.IncidentNetName, listener);
        }

        public void addMembers(List<Endpoint> endpoints, Talkgroup talkgroup, ITalkgroupCompletionListener listener)
        {
            validateTeamSession();
            validateTalkgroup(talkgroup);
            validateTalkgroupOwnership(talkgroup.Name);

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // Null entries are skipped and members are added one at a time. A
                    // ServiceException stops the loop, so members added before it stay on the TIM
                    // and in the cache while the listener gets onFailure.
                    foreach (Endpoint endpoint in endpoints)
                    {
                        if (endpoint != null)
                        {
                            mSession.ApiConnection.getTimConnection().addTalkgroupMember(endpoint.EndpointId, talkgroup.Name, endpoint.Type != Endpoint.EType.IWS);

                            TalkgroupEndpoint tgEndpoint = new TalkgroupEndpoint() { EndpointId = endpoint.EndpointId, Agency = endpoint.Agency, EndpointName = endpoint.Name };
                            mSession.Database.getTalkgroupDatabaseWorker().updateEndpoint(talkgroup.Name, tgEndpoint);
                        }
                    }
                    sendOnSuccess(listener);
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Unable to add members to " + talkgroup.Name, e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }

        public void removeMember(Talkgroup talkgroup, TalkgroupEndpoint endpoint, ITalkgroupCompletionListener listener)
        {
            validateEndpoint(endpoint);
            // Both public overloads only null-check the endpoint and pass on its EndpointId; the
            // role, talkgroup and ownership checks run in the private overload.
            removeMember(talkgroup, endpoint.EndpointId, listener);
        }

        public void removeMember(Talkgroup talkgroup, Endpoint endpoint, ITalkgroupCompletionListener listener)
        {
            validateEndpoint(endpoint);
            removeMember(talkgroup, endpoint.EndpointId, listener);
        }


        public List<Endpoint> findBlockedEndpoints(BlockedEndpointOrderBy orderBy)
        {
            return mSession.Database.getTalkgroupDatabaseWorker().getBlockedEndpoints(orderBy);
        }

        public void unBlockEndpoint(Endpoint endpoint, ITalkgroupCompletionListener listener)
        {
            validateTeamSession();
            validateEndpoint(endpoint);

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    mSession.ApiConnection.getTimConnection().unblockMember(mSession.SessionData.EndpointId, endpoint.EndpointId);
                    // The block is removed on the TIM first and from the cached blocked endpoints
                    // only after that call returns.
                    mSession.Database.getTalkgroupDatabaseWorker().deleteBlockedEndpoint(endpoint.EndpointId);
                    sendOnSuccess(listener);
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Problem unblocking " + endpoint.EndpointId, e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }

        private void validateTeamSession()
        {
            if (mSession == null)
            {
                throw new SessionException("Session is currently null", SessionException.ExceptionType.NO_SESSION);
            }

            // Either the Team or the Dispatch role passes; any other role gets INVALID_ROLE.
            if (!mSession.Connection.Role.Team && !mSession.Connection.Role.Dispatch)
            {
                throw new SessionException("You must be @Team to use this manager", SessionException.ExceptionType.INVALID_ROLE);
            }
        }

        private void validateTalkgroupOwnership(string talkgroupName)
        {
            Talkgroup talkgroup;
            try
            {
                // Ownership is decided from the local cache, so a talkgroup that exists on the TIM
                // but is not cached fails with UNKNOWN_INCIDENT.
                talkgroup = mSession.Database.getTalkgroupDatabaseWorker().getTalkgroup(talkgroupName);
            }
            catch (DaoException e)
            {
                throw new SessionException("Problem validating talkgroup!", e, SessionException.ExceptionType.DB);
            }

            if (talkgroup == null)
            {
                throw new SessionException("Talkgroup does not exists!", SessionException.ExceptionType.UNKNOWN_INCIDENT);
            }

            // String inequality compares values, so the cached Creator must equal this session's
            // EndpointId exactly; for example, a creator of "ep7" against a session id of "ep7"
            // passes.
            if (mSession.SessionData.EndpointId != talkgroup.Creator)
            {
                throw new SessionException("You do not control this talkgroup!", SessionException.ExceptionType.INVALID_ADHOC);
            }
        }

        private void validateEndpoint(Endpoint endpoint)
        {
            if (endpoint == null)
            {
                throw new SessionException("Endpoint is null", SessionException.ExceptionType.INVALID_ENDPOINT);
            }
        }

        private void validateEndpoint(TalkgroupEndpoint endpoint)
        {
            if (endpoint == null)
            {
                throw new SessionException("TalkgroupEndpoint is null", SessionException.ExceptionType.INVALID_ENDPOINT);
            }
        }

        private void validateTalkgroup(Talkgroup talkgroup)
        {
            if (talkgroup == null)
            {
                throw new SessionException("Talkgroup is null", SessionException.ExceptionType.INVALID_ADHOC);
            }
        }

        /// <summary>
        /// The Incident overload reuses the talkgroup message text and the INVALID_ADHOC type.
        /// </summary>
        private void validateTalkgroup(Incident incident)
        {
            if (incident == null)
            {
                throw new SessionException("Talkgroup is null", SessionException.ExceptionType.INVALID_ADHOC);
            }
        }

        /// <summary>
        /// This method is shared by both public addMember overloads and checks only the role and
        /// the endpoint, so its callers must validate the talkgroup and ownership first.
        /// </summary>
        private void addMember(Endpoint endpoint, string incidentName, ITalkgroupCompletionListener listener)
        {
            validateTeamSession();
            validateEndpoint(endpoint);

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    // Place the endpoint into the incident
                    mSession.ApiConnection.getTimConnection().addTalkgroupMember(endpoint.EndpointId, incidentName, endpoint.Type != Endpoint.EType.IWS);

                    // Cache the membership
                    TalkgroupEndpoint tgEndpoint = new TalkgroupEndpoint() { EndpointId = endpoint.EndpointId, Agency = endpoint.Agency, EndpointName = endpoint.Name };
                    mSession.Database.getTalkgroupDatabaseWorker().updateEndpoint(incidentName, tgEndpoint);

                    sendOnSuccess(listener);
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Unable to add member to " + incidentName, e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }

        private void removeMember(Talkgroup talkgroup, string endpointId, ITalkgroupCompletionListener listener)
        {
            validateTeamSession();
            validateTalkgroup(talkgroup);
            validateTalkgroupOwnership(talkgroup.Name);

            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    mSession.ApiConnection.getTimConnection().removeTalkgroupMember(endpointId, talkgroup.Name);
                    // The cache deletion is keyed by both the talkgroup name and the endpoint id.
                    mSession.Database.getTalkgroupDatabaseWorker().deleteTalkgroupEndpoint(talkgroup.Name, endpointId);
                    sendOnSuccess(listener);
                }
                catch (ServiceException e)
                {
                    sendOnFailure(listener, new SessionException("Unable to remove " + endpointId + " from " + talkgroup.Name + " online", e, SessionException.ExceptionType.ADHOC_TALKGROUP));
                }
            });
        }

        /// <summary>
        /// Writes each named talkgroup with its TIM metadata and then each of its current members,
        /// making two TIM calls per talkgroup; for example, ten names cost twenty calls.
        /// </summary>
        private void updateTalkgroupDatabase(List<string> talkgroups)
        {
            // Update the current talkgroup list
            ITalkgroupDatabaseWorker dbWorker = mSession.Database.getTalkgroupDatabaseWorker();
            foreach (string talkgroupName in talkgroups)
            {
                TalkgroupMetadata metadata = mSession.ApiConnection.getTimConnection().getMetadataForTalkgroup(talkgroupName);
                // Active, Creator and Type all come from the TIM metadata, not from any existing
                // cache entry.
                Talkgroup tg = new Talkgroup() { Name=talkgroupName, Active=metadata.Active, Creator=metadata.Creator, Type=metadata.Type};

                dbWorker.updateTalkgroup(tg);

                // Update the current membership of the talkgroup
                foreach (TalkgroupEndpoint tgEndpoint in mSession.ApiConnection.getTimConnection().getMembersInTalkgroup(talkgroupName))
                {
                    dbWorker.updateEndpoint(talkgroupName, tgEndpoint);
                }
            }
        }

        /// <summary>
        /// A null listener is allowed and receives nothing. An exception thrown by the listener is
        /// reported as UNKNOWN and swallowed, so it does not escape on the pool thread.
        /// </summary>
        private void sendOnSuccess(ITalkgroupCompletionListener listener)
        {
            if (listener != null)
            {
                try
                {
                    listener.onSuccess();
                }
                catch (Exception e)
                {
                    string error = "Critical Error in TalkgroupCompletionListener onSuccess - skipping!";
                    mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, error, new ServiceException(e));
                }
            }
        }

        private void sendOnFailure(ITalkgroupCompletionListener listener, SessionException exception)
        {
            if (listener != null)
            {
                try
                {
                    listener.onFailure(exception);
                }
                catch (Exception e)
                {
                    string error = "Critical Error in TalkgroupCompletionListener onFailure - skipping!";
                    // The error is reported only when an error controller is present; in either
                    // case the listener's exception does not propagate.
                    if (mSession.ErrorController != null)
                    {
                        mSession.ErrorController.OnError(CApiErrorListener.UNKNOWN, error, new ServiceException(e));
                    }
                }
            }
        }

    }
}
