/*
 * Sets up and serves the SQLite-backed database. init opens one connection and keeps it, collects
 * schema statements from the endpoint, incident and talkgroup workers, and runs them in order on
 * that connection. Later workers are fresh objects bound to this instance. dropTable and the
 * workers open their own connections through GetNewConnection. init must run before LOG or
 * holdOpen are used, since both stay null until then.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Data;
using Selmenex.Commons.Dao.Worker;
using Selmenex.Util;

namespace Selmenex.Commons.Dao.Impl
{
    class DotNetDatabaseImpl : IDatabase, IDatabaseSchema
    {
        /// <summary>
        /// Opened in init and kept for the life of this object; all schema statements run on it.
        /// </summary>
        private IDatabaseConnection holdOpen;
        private static String SQLiteVersion = "3";
        public String Version { get; } = SQLiteVersion;
        
        private Log LOG;

        public void init()
        {
            LOG = LogFactory.Create("DotNetDatabaseImpl", LogFactory.CreateType);

            holdOpen = this.GetNewConnection();

            IEndpointDatabaseWorker endpointTables = new EndpointDatabaseWorkerImpl(this);
            IIncidentDatabaseWorker incidentTables = new IncidentDatabaseWorkerImpl(this);
            ITalkgroupDatabaseWorker talkgroupTables = new TalkgroupDatabaseWorkerImpl(this);

            // Every worker appends to this one list, so statements run in endpoint, incident,
            // talkgroup order. Within each worker they keep the order that worker added them.
            var schemaPayloads = new List<String>();
            endpointTables.GetTableClasses(schemaPayloads);
            incidentTables.GetTableClasses(schemaPayloads);
            talkgroupTables.GetTableClasses(schemaPayloads);

            foreach (var payload in schemaPayloads)
            {
                using (IDatabaseCommand command = holdOpen.CreateCommand(payload))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public void dropTempTables()
        {
            dropTable("endpoints");
        }

        /// <summary>
        /// Returns a new worker on each call, built on this instance like the ones init uses.
        /// </summary>
        public IEndpointDatabaseWorker getEndpointDatabaseWorker()
        {
            return new EndpointDatabaseWorkerImpl(this);
        }

        public IIncidentDatabaseWorker getIncidentDatabaseWorker()
        {
            return new IncidentDatabaseWorkerImpl(this);
        }

        public ITalkgroupDatabaseWorker getTalkgroupDatabaseWorker()
        {
            return new TalkgroupDatabaseWorkerImpl(this);
        }

        public void dropTable(String tableName)
        {
            using (IDatabaseConnection connection = this.GetNewConnection())
            using (IDatabaseCommand command = connection.CreateCommand())
            {
                // Double quotes in the name are doubled so it stays one quoted identifier, e.g.
                // a"b becomes "a""b". A null name becomes empty, and IF EXISTS makes a missing
                // table a no-op.
                command.CommandText = string.Format("DROP TABLE IF EXISTS \"{0}\"", (tableName ?? string.Empty).Replace("\"", "\"\""));
                command.ExecuteNonQuery();
            }
        }

        public IDatabaseConnection GetNewConnection()
        {
            return new DotNetDbConnection();
        }
    }
}
