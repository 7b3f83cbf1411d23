/*
 * Shapes the JSON the server returns for Newtonsoft.Json to fill: a user's organisations, each
 * with units, persons and their remotes, plus a separate organisation-level remote record. Every
 * list property starts as an empty list on a new object.
 */
using System.Collections.Generic;


namespace BTLoader
{
    class BTLoaderData
    {
        public BTLoaderData()
        {
            
        }

        public long UserId { get; set; }
        /// <summary>
        /// Filled at login; OrganisationListAct later replaces one organisation's Units with those
        /// from a separate reply.
        /// </summary>
        public List<BTLoaderOrganisation> Orgs { get; set; } = new List<BTLoaderOrganisation>();
    }

    class BTLoaderOrganisation
    {
        public long OrgId { get; set; }
        public string OrgName { get; set; }
        public List<BTLoaderUnit> Units { get; set; } = new List<BTLoaderUnit>();
    }

    class BTLoaderUnit
    {
        public long UnitId { get; set; }
        public string UnitDesc { get; set; }
        public string residentCode { get; set; }
        public List<BTLoaderUnitPerson> Persons { get; set; } = new List<BTLoaderUnitPerson>();
    }

    class BTLoaderUnitPerson
    {
        public long PersonId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<BTLoaderUnitPersonRemote> Remotes { get; set; } = new List<BTLoaderUnitPersonRemote>();
    }

    class BTLoaderUnitPersonRemote
    {
        public long Id { get; set; }
        public string RemoteId { get; set; }
        /// <summary>
        /// BTEncode counts a remote as a duplicate only when this string equals the received serial
        /// in decimal, e.g. "50406213".
        /// </summary>
        public string RemoteSerial { get; set; }
    }

    class BTLoaderOrgRemote
    {
        public long Id { get; set; }
        public string RemoteId { get; set; }
        public string RemoteSerial { get; set; }
        public long OrgId { get; set; }
    }



}
