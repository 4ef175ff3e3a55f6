/*
 * Holds the three role flags of a connection and maps them to the Role values a client can take.
 */
using System.Collections.Generic;

namespace Selmenex.Commons.Session
{
    public class Roles
    {
        public bool Command { get; set; }

        public bool Team { get; set; }

        public bool Dispatch { get; set; }

        public List<Role> getRoles()
        {
            List<Role> roles = new List<Role>();
            // Command with either Dispatch or Team yields both COMMAND and TEAM, and Dispatch
            // alone yields an empty list. Example: with Command and Dispatch set, the result is
            // [COMMAND, TEAM].
            if ((Command && Dispatch) || (Command && Team))
            {
                roles.Add(Role.COMMAND);
                roles.Add(Role.TEAM);
            }
            else if (Command)
            {
                roles.Add(Role.COMMAND);
            }
            else if (Team)
            {
                roles.Add(Role.TEAM);
            }
            return roles;
        }

        public override string ToString()
        {
            return string.Format("Roles{{Command={0}, Team={1}, Dispatch={2}}}", Command, Team, Dispatch);
        }

        public override int GetHashCode()
        {
            // Each flag is its own bit (1, 2 and 4), so the eight combinations get eight distinct
            // codes; for example, Command and Team gives 3.
            var hashCode = Command ? 1 : 0;
            hashCode += Team ? 2 : 0;
            hashCode += Dispatch ? 4 : 0;

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
                return true;
            Roles other = obj as Roles;
            // Because the codes are distinct, equal codes mean that all three flags match.
            return (other != null) && (GetHashCode() == other.GetHashCode());
        }
    }
}
