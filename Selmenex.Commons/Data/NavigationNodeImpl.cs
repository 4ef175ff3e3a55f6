/*
 * A plain node for navigation data with settable properties; equality and hashing use only Id,
 * ParentId, EndpointId, Type and Label.
 */
using System;

namespace Selmenex.Commons.Data
{
	public class NavigationNodeImpl : INavigationNode
	{
		public string EndpointId { get; set; }

		public NodeType Type { get; set; }

		public string Label { get; set; }

		/// <summary>
		/// Defaults to -1 until an icon is assigned.
		/// </summary>
		public int IconResourceId { get; set; } = -1;

		public bool Secured { get; set; }

		public string Status { get; set; }

		public bool Controllable { get; set; }

		public int Id { get; set; }

		public int ParentId { get; set; }

		public override bool Equals(Object o)
		{
			if (this == o)
			{
				return true;
			}

			NavigationNodeImpl that = o as NavigationNodeImpl;
			if (that == null)
			{
				return false;
			}

			// Secured, Status, Controllable and IconResourceId are left out, so nodes that differ
			// only in those are equal.
			return Id == that.Id &&
				ParentId == that.ParentId &&
				string.Equals(EndpointId, that.EndpointId) &&
				Type == that.Type &&
				string.Equals(Label, that.Label);
		}

		public override int GetHashCode()
		{

			int result = EndpointId != null ? EndpointId.GetHashCode() : 0;
			// Uses the same five fields as Equals, combined with a multiplier of 31, so equal
			// nodes share a hash.
			result = 31 * result + Type.GetHashCode();
			result = 31 * result + (Label != null ? Label.GetHashCode() : 0);
			result = 31 * result + Id;
			result = 31 * result + ParentId;
			return result;
		}

		public override string ToString()
		{
			return string.Format("Agency{{Label='{0}', EndpointId='{1}', Type='{2}', IconIndex='{3}, Secured='{4}', Status='{5}', Controllable='{6}', Id='{7}, ParentId='{8}'}}",
				Label, EndpointId, Type, IconResourceId, Secured, Status, Controllable, Id, ParentId);
		}

	}
}
