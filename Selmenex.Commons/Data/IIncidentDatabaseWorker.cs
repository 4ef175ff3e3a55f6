/*
 * Declares storage for incidents and what belongs to them: members, text messages, shared files
 * and net conduits, most of it looked up by incident id. Member and conduit removal take
 * RemoveIncidentMember and RemoveIncidentNetConduit messages, while incidents and files are
 * removed by passing the stored object itself.
 */
using System.Collections.Generic;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Data {
  public interface IIncidentDatabaseWorker {
    void GetTableClasses(List<string> sqlStatements);
    void cleanUpIncidentTables();

    void deleteIncident(Incident incident);
    void updateIncident(Incident incident);
    Incident findIncident(string incidentId);

    void updateIncidentMember(IncidentMember incidentMember);
    void deleteIncidentMember(RemoveIncidentMember incidentMember);
    /// <summary>
    /// A single member is found by the pair of endpoint id and incident id, matching the endpointId
    /// and incident_net_id columns of incident_members.
    /// </summary>
    IncidentMember findIncidentMember(string endpointId, string incidentId);
    List<IncidentMember> findIncidentMembers(string incidentId, EndpointFilter filter, EndpointOrderBy orderBy);
    List<Incident> findIncidentsByMember(string endpointId);
    List<Incident> getAllIncidents();

    List<TextMessage> findTextMessages(string incidentNetId);
    void updateTextMessage(TextMessage textMessage);
    /// <summary>
    /// Text messages are removed for a whole incident at once; no per-message delete is declared.
    /// </summary>
    void deleteTextMessages(string incidentNetId);

    void updateIncidentFile(IncidentFile incidentFile);
    void deleteIncidentFile(IncidentFile incidentFile);
    List<IncidentFile> findIncidentFiles(string incident);
    IncidentFile findIncidentFile(string uniqueFileId);
    List<IncidentFile> getAllIncidentFiles();

    void updateIncidentNetConduit(UpdateIncidentNetConduit conduit);
    void deleteIncidentNetConduit(RemoveIncidentNetConduit conduit);
    List<UpdateIncidentNetConduit> getAllIncidentNetConduits();
    /// <summary>
    /// The list lookup narrows an incident's conduits by IncidentConduitType, and the single lookup
    /// narrows them by name.
    /// </summary>
    List<UpdateIncidentNetConduit> findIncidentNetConduits(string incidentNetId, IncidentConduitType type);
    UpdateIncidentNetConduit findIncidentNetConduit(string incidentNetId, string name);
  }
}
