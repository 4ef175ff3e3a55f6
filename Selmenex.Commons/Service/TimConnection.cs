using Selmenex.Commons.Http.Message;
using System.Collections.Generic;
using System.Linq;

namespace Selmenex.Commons.Service
{
    /// <summary>
    ///  Interface for actual strategies to communicate with a server for TIM requests
    /// </summary>
    public abstract class TimConnection
    {

        /// <summary>
        /// Parameter and command names passed to the TIM server; subclasses build requests from
        /// these, so their text must match what the server expects.
        /// </summary>
        protected const string TP = "TP";
        protected const string ID = "ID";
        protected const string TG = "TG";
        protected const string B_ID = "B_ID";
        protected const string R_ID = "R_ID";
        protected const string CT = "CT";
        protected const string CH = "CH";
        protected const string TY = "TY";
        protected const string EP_ID = "EP_ID";
        protected const string COMMAND_LIST_CTG = "LIST_CTG";
        protected const string COMMAND_LIST_ALLTG = "LIST_ALLTG";
        protected const string COMMAND_LIST_EP = "LIST_EP";
        protected const string COMMAND_LIST_EPTG = "LIST_EPTG";
        protected const string COMMAND_LIST_MEM = "LIST_MEM";
        protected const string COMMAND_LIST_TGMD = "LIST_TGMD";
        protected const string COMMAND_LIST_H8ME = "LIST_H8ME";
        protected const string COMMAND_LIST_D2ME = "LIST_D2ME";
        protected const string COMMAND_UB_MEM = "UB_MEM";
        protected const string COMMAND_CRT_TG = "CRT_TG";
        protected const string COMMAND_DEL_TG = "DEL_TG";
        protected const string COMMAND_TG_OFL = "TG_OFL";
        protected const string COMMAND_TG_ONL2 = "TG_ONL2";
        protected const string COMMAND_TG_OFL2 = "TG_OFL2";
        protected const string COMMAND_ADD_MEM = "ADD_MEM";
        protected const string COMMAND_LIST_TTG = "LIST_TTG";
        protected const string COMMAND_DEL_MEM = "DEL_MEM";
        protected const string COMMAND_LIST_EPMD = "LIST_EPMD";
        protected const string COMMAND_LIST_EPTY = "LIST_EPTY";

        /// <summary>
        /// Returns talkgroup names created by the given endpoint.
        /// </summary>
        public abstract List<string> getTalkgroupsByCreator(string endpointId);

        /// <summary>
        ///  Get all talkgroups in the server.
        /// </summary>
        /// <returns></returns>
        public abstract List<string> getAllTalkgroups();

        /// <summary>
        /// Returns every endpoint known to the TIM server.
        /// </summary>
        public abstract List<TalkgroupEndpoint> getAllEndpoints();
        /// <summary>
        ///  Returns all messaged talkgroups in the system.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public abstract List<string> getAllTalkgroupsWithType(string type);

        /// <summary>
        ///  Gets all talkgroups a member of a talkgroup is part of.
        /// </summary>
        /// <param name="endpointId"></param>
        /// <returns></returns>
        public abstract List<string> getTalkgroupsMemberIsPartOf(string endpointId);

        /// <summary>
        ///  Get all members in a talkgroups
        /// </summary>
        /// <param name="talkgroupName"></param>
        /// <returns></returns>
        public abstract List<TalkgroupEndpoint> getMembersInTalkgroup(string talkgroupName);

        /// <summary>
        ///  Get metadata for a talkgroup, which explains what the talkgroup is and states
        /// </summary>
        /// <param name="talkgroupName"></param>
        /// <returns></returns>
        public abstract TalkgroupMetadata getMetadataForTalkgroup(string talkgroupName);

        /// <summary>
        ///  Get a list of endpoints that are blocking an endpoints communication
        /// </summary>
        /// <param name="endpointId"></param>
        /// <returns></returns>
        public abstract List<string> getBlockingEndpoints(string endpointId);

        /// <summary>
        ///  Get a list of endpoints that have been blocked by an endpoint
        /// </summary>
        /// <param name="endpointId"></param>
        /// <returns></returns>
        public abstract List<TalkgroupEndpoint> getBlockedEndpoints(string endpointId);

        /// <summary>
        ///  Unblock a block endpoint
        /// </summary>
        /// <param name="blockerId"></param>
        /// <param name="recipientId"></param>
        public abstract void unblockMember(string blockerId, string recipientId);

        /// <summary>
        ///  Create a talkgroup
        /// </summary>
        /// <param name="creatorEndpointId"></param>
        /// <param name="type"></param>
        /// <param name="talkgroupName"></param>
        public abstract void createTalkgroup(string creatorEndpointId, string type, string talkgroupName);

        /// <summary>
        /// Delete a talkgroup
        /// </summary>
        /// <param name="talkgroupName"></param>
        public abstract void deleteTalkgroup(string talkgroupName);

        /// <summary>
        ///  Take all talkgroups offline that where valid for a creator endpoint.
        /// </summary>
        /// <param name="creatorEndpointId"></param>
        public abstract void takeAllTalkgroupsOffline(string creatorEndpointId);

        /// <summary>
        ///  Take a talkgroup offline.
        /// </summary>
        /// <param name="talkgroupName"></param>
        public abstract void takeSpecificTalkgroupOffline(string talkgroupName);

        /// <summary>
        ///  Take a talkgroup online
        /// </summary>
        /// <param name="talkgroupName"></param>
        public abstract void takeSpecificTalkgroupOnline(string talkgroupName);

        /// <summary>
        ///  Add a member to talkgroup.
        /// </summary>
        /// <param name="endpointId"></param>
        /// <param name="talkgroupName"></param>
        /// <param name="isChannel"></param>
        public abstract void addTalkgroupMember(string endpointId, string talkgroupName, bool isChannel);

        /// <summary>
        ///  Remove a member from a talkgroup.
        /// </summary>
        /// <param name="endpointId"></param>
        /// <param name="talkgroupName"></param>
        public abstract void removeTalkgroupMember(string endpointId, string talkgroupName);

        /// <summary>
        ///  Get endpoint metadata for one endpoint.
        /// </summary>
        /// <param name="endpointId"></param>
        /// <returns></returns>
        public abstract TalkgroupEndpointMetadata getMetadataForEndpoint(string endpointId);

        /// <summary>
        ///  Get all endpoints with a type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public abstract List<TalkgroupEndpoint> getEndpointsWithType(string type);

    }
}
