/*
 * Carries out incident operations for one session: replies to invitations, creating incidents,
 * looking up incidents and members, and creating incident instances. Every operation goes through
 * the IInternalSession given at construction. It either sends a message with sendMessage or
 * queries the session database's incident or talkgroup worker. Arguments are checked first.
 * Invalid input, database errors (DaoException) and send errors (ServiceException) all become
 * IncidentException with a numeric code, so callers see one exception type. createIncident and
 * getIncidentInstance also register message listeners on the session, and these deliver later
 * results to the caller's callback.
 */
using System.Collections.Generic;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Http.Message;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Session.Listeners;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using System;
using System.Net;

namespace Selmenex.Commons.Session
{
    /// <summary>
    /// Keeps no state besides the session. addIncidentCallback and removeIncidentCallback store
    /// nothing here and hand the listener straight to the session.
    /// </summary>
    class IncidentManagerImpl : IIncidentManager
    {
        IInternalSession mSession;

        internal IncidentManagerImpl(IInternalSession session)
        {
            mSession = session;
        }


        public void acceptInvite(Invitation invitation)
        {
            // Throws IncidentException with code 18 before any message is built, so the
            // IncidentNetId read below is never null.
            validateInvitation(invitation);
            try
            {
                var accept = new AcceptInvitation();
                accept.EndpointId = "null"; //only one endpoint in the room. We are sending for our self!
                accept.IncidentNetId = invitation.Incident.IncidentNetId;
                mSession.sendMessage(accept);
            }
            catch (ServiceException se)
            {
                // Only send failures are wrapped here, and the original ServiceException is kept
                // as the cause.
                throw new IncidentException("Couldn't send accept invite to: "+invitation.Incident.IncidentNetId,
                    se, 4); 
            }
        }

        /// <exception cref="IncidentException"></exception>
        public void rejectInvite(Invitation invitation)
        {
            validateInvitation(invitation);
            try
            {
                var reject = new RejectInvitation();
                reject.EndpointId = "null"; //only one endpoint in the room. We are sending for our self!
                reject.IncidentNetId = invitation.Incident.IncidentNetId;
                mSession.sendMessage(reject);
            }
            catch (ServiceException se)
            {
                throw new IncidentException("Couldn't send reject invite to: " + invitation.Incident.IncidentNetId,
                    se, 4);
            }
        }

        public void blockInvite(Invitation invitation) 
        {
            validateInvitation(invitation);
            try
            {
                // Only an endpoint whose connection role includes Team records the block. For
                // other roles the invite is simply rejected, with no reason and nothing stored.
                if (mSession.Connection.Role.Team)
                {
                    var reject = new RejectInvitation();
                    reject.EndpointId = "null"; //only one endpoint in the room. We are sending for our self!
                    reject.IncidentNetId = invitation.Incident.IncidentNetId;
                    // The Reason is the only difference from the message that rejectInvite sends.
                    reject.Reason = "Blocked";
                    mSession.sendMessage(reject);

                    Endpoint inviter = invitation.InvitingEndpoint;
                    // A missing inviter still leaves the rejection sent; only the blocked-endpoint
                    // record is skipped.
                    if (inviter != null)
                    {
                        TalkgroupEndpoint blocked = new TalkgroupEndpoint();
                        blocked.EndpointId = inviter.EndpointId;
                        blocked.EndpointName = inviter.Name;
                        blocked.Agency = inviter.Agency;
                        // The block is stored after the rejection has been sent, so a send that
                        // throws leaves no record.
                        this.mSession.Database.getTalkgroupDatabaseWorker().updateBlockedEndpoint(blocked);
                    }
                }
                else
                {
                    // rejectInvite turns its own send failure into an IncidentException. In this
                    // branch the caller therefore sees the reject message, not the block message
                    // below.
                    this.rejectInvite(invitation);
                }
            }
            catch (ServiceException se)
            {
                throw new IncidentException("Couldn't block invite to: " + invitation.Incident.IncidentNetId,
                    se, 4);
            }
        }

        /// <exception cref="IncidentException"></exception>
        
        public void createIncident(String incidentName, bool secure, ICreateIncidentListener callback)
        {
            // Checked against every role the session can take, not the current connection role. It
            // also runs before the name check, so a caller without the role gets code 11 even when
            // the name is bad.
            if (!mSession.CapableRoles.Contains(Role.COMMAND))
            {
                throw new IncidentException("You must have a role type of COMMAND to create an incident!",
                                            11);
            }
            // The limit applies to the raw name: 20 characters pass and 21 fail. The sent value is
            // URL-encoded afterwards and can be longer; for example "Fire & Rescue" (13
            // characters) is sent as "Fire+%26+Rescue" (15).
            if (incidentName == null || incidentName.Equals("") || incidentName.Length > 20)
            {
                throw new IncidentException(String.Format("The incident name '{0}' is null, empty or longer than 20 characters.", incidentName),
                                            2);
            }
            CreateIncidentMessageListener listener = null;
            try
            {
                // The listener is registered before the existence check and the send, so it is
                // already in place when a reply arrives. Without a callback no listener is made,
                // and listener stays null.
                if (callback != null)
                {
                    listener = new CreateIncidentMessageListener(mSession,callback,incidentName);
                    mSession.registerListener(listener);
                }
                // A duplicate name is refused locally, before any message is sent.
                if (mSession.Database.getIncidentDatabaseWorker().findIncident(incidentName) == null)
                {
                    CreateIncidentNet createIncidentNet = new CreateIncidentNet { IncidentNetName = WebUtility.UrlEncode(incidentName), Secure = secure };
                    mSession.sendMessage(createIncidentNet);
                }
                else
                {
                    // The listener is removed before throwing. This IncidentException is neither a
                    // DaoException nor a ServiceException, so it passes the catches below
                    // unchanged, with code 5.
                    mSession.removeListener(listener);
                    throw new IncidentException(String.Format("Incident name: '{0}' already exists!", incidentName),
                                                5);
                }
               
            }
            catch (DaoException de)
            {
                // Database failures map to code 6 and send failures to code 4, matching the other
                // methods in this class; either way the listener registered above is removed.
                mSession.removeListener(listener);
                throw new IncidentException("Error communicating with database.",de, 6);
            }
            catch (ServiceException se)
            {
                mSession.removeListener(listener);
                throw new IncidentException("Unable to send CreateIncidentNet to epsw.", se, 4);
            }
        }

        /// <exception cref="IncidentException"></exception>
        
        public Incident getIncidentById(String incidentId)
        {
            validateIncidentId(incidentId);
            try
            {
                // A null result is passed through unchanged; getIncidentInstance treats the same
                // null as a missing incident.
                return mSession.Database.getIncidentDatabaseWorker().findIncident(incidentId);
            }
            catch (DaoException de)
            {
                throw new IncidentException("Couldn't find incident: " + incidentId, de, 6);
            }
        }

        /**
         * @param incidentId
         * @return list of members of incidentId.
         * @throws IncidentException - if there is an error getting incidentMembers.
         */
        public List<IncidentMember> getIncidentMembers(String incidentId)
        {
            validateIncidentId(incidentId);
            try
            {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentMembers(incidentId, null, null);
            }
            catch (DaoException de)
            {
                throw new IncidentException("Couldn't find IncidentMembers: " + incidentId, de, 6);
            }
        }

        /**
         * @return list of all incidents in the system (even ones the user is not in)
         * @throws IncidentException - if there is an error getting incidents.
         */
        public List<Incident> getAllIncidents()
        {
            try
            {
                return mSession.Database.getIncidentDatabaseWorker().getAllIncidents();
            }
            catch (DaoException de)
            {
                throw new IncidentException("Couldn't get incidents.", de, 6);
            }
        }

        /**
         * @param endpointId endpoint to get incidents for.
         * @return list of incidents endpointId is in.
         * @throws IncidentException - if there is an error getting incidents.
         */
        public List<Incident> getIncidents(String endpointId)
        {
            validateEndpointId(endpointId);
            try
            {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentsByMember(endpointId);
            }
            catch (DaoException de)
            {
                throw new IncidentException("Couldn't get incident for endpoint: " + endpointId, de, 6);
            }
        }

        /**
         * @param endpointId
         * @param incidentId
         * @return IncidentMember of endpointId in incidentId
         * @throws IncidentException - if there is an error getting incidentMembers.
         */
        public IncidentMember getIncidentMember(String endpointId, String incidentId)
        {
            // The endpoint id is checked first, so when both ids are empty the code is 3, not 2.
            validateEndpointId(endpointId);
            validateIncidentId(incidentId);
            try
            {
                return mSession.Database.getIncidentDatabaseWorker().findIncidentMember(endpointId, incidentId);
            }
            catch (DaoException de)
            {
                throw new IncidentException("Couldn't get IncidentMember: " + endpointId + " in " + incidentId, de, 6);
            }
        }
        
        public IIncidentInstance getIncidentInstance(String incidentNetId, IIncidentInstanceListener callback)
        {
            validateIncidentId(incidentNetId);
            try
            {
                // Existence is confirmed before any listener is registered. A missing incident
                // (code 7) or a database failure (code 6) therefore leaves nothing registered on
                // the session.
                if (mSession.Database.getIncidentDatabaseWorker().findIncident(incidentNetId) == null)
                {
                    // Thrown inside the try but not a DaoException, so it leaves with code 7 and
                    // is not rewrapped as code 6.
                    throw new IncidentException("Incident: " + incidentNetId + " does not exist", 7);
                }
            }
            catch (DaoException de)
            {
                throw new IncidentException("Could not get an incident Instance for: " + incidentNetId, de, 6);
            }

            IncidentInstanceMessageListener lh = null;
            if (callback != null)
            {
                // Without a callback, lh stays null and the instance is built with no listener.
                lh = new IncidentInstanceMessageListener(mSession,incidentNetId,callback);
                mSession.registerListener(lh);
            }

            return new IncidentInstanceImpl(mSession, incidentNetId, lh);
        }
		
		/// <exception cref="IncidentException"></exception>
        public IIncidentInstance getIncidentInstance(Incident incident, IIncidentInstanceListener callback)
        {
            if (incident == null)
            {
                throw new IncidentException("Unable to getIncidentInstance, reason: incident == null", 2);
            }
            // Delegates to the id overload, so the same validation and existence check apply; a
            // null IncidentNetId is reported there as code 2.
            return this.getIncidentInstance(incident.IncidentNetId, callback);
        }
		
        public void addIncidentCallback(IIncidentListener callback)
        {
            mSession.addIncidentCallback(callback);
        }

        public void removeIncidentCallback(IIncidentListener callback)
        {
            mSession.removeIncidentCallback(callback);
        }

        /// <exception cref="IncidentException"></exception>
        private void validateEndpointId(String endpointId)
        {
            // Null and empty both fail with code 3; an id made only of whitespace passes.
            if (string.IsNullOrEmpty(endpointId))
            {
                throw new IncidentException("Invalid endpointId name: '" + endpointId + "'",
                                            3);
            }
        }

        /// <exception cref="IncidentException"></exception>
        private void validateIncidentId(String incidentId)
        {
            // The same check as validateEndpointId, but with code 2.
            if (string.IsNullOrEmpty(incidentId))
            {
                throw new IncidentException("Invalid incidentId name: '" + incidentId + "'",
                                            2);
            }
        }

        private void validateInvitation(Invitation invitation)
        {
            // The checks short-circuit from left to right, so Incident is never read from a null
            // invitation. A null invitation formats as an empty string, which gives the message
            // "Invalid invitation ''".
            if (invitation == null || invitation.Incident == null || invitation.Incident.IncidentNetId == null)
            {
                throw new IncidentException(String.Format("Invalid invitation '{0}'",invitation),
                                            18);
            }
        }
    }
}
