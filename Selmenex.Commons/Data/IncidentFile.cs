/*
 * IncidentFile extends BaseFile with a transfer State and a source Endpoint, and it can be filled
 * from a database row or merged from another instance. The reader constructor maps known column
 * names onto inherited properties. UpdateCopy copies only the values a source actually holds,
 * except Timestamp, which it always copies. State text is parsed case-sensitively through
 * getState.
 */
using Selmenex.Commons.Dao;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using System;
using System.Text;

namespace Selmenex.Commons.Data
{
	public class IncidentFile : BaseFile
	{
		public IncidentFile() : base() { }

		public IncidentFile(IncidentFile other) : base()
		{
			UpdateCopy(other, this);
		}

		public IncidentFile(IDatabaseReader set)
		{
			// Columns are matched by exact name; NULL cells and unlisted columns leave the
			// property untouched.
			for (int i = 0; i < set.FieldCount; i++)
			{
				if (!set.IsDBNull(i))
				{
					string field = set.GetName(i);
					if (field.Equals("id"))
					{
						Identifier = set.GetString(i);
					}
					else if (field.Equals("location"))
					{
						Location = set.GetString(i);
					}
					else if (field.Equals("time_stamp"))
					{
						Timestamp = set.GetDateTime(i);
					}
					else if (field.Equals("endpointId"))
					{
						SourceEndpointId = set.GetString(i);
					}
					else if (field.Equals("destination"))
					{
						Destination = set.GetString(i);
					}
					else if (field.Equals("title"))
					{
						Title = set.GetString(i);
					}
					else if (field.Equals("size"))
					{
						Size = set.GetString(i);
					}
					else if (field.Equals("status"))
					{
						Status = set.GetString(i);
					}
					else if (field.Equals("file_progress"))
					{
						Progress = set.GetString(i);
					}
					else if (field.Equals("description"))
					{
						Description = set.GetString(i);
					}
					else if (field.Equals("incident_net_id"))
					{
						IncidentId = set.GetString(i);
					}
					else if (field.Equals("state"))
					{
						// SetState ignores empty text, and text that names no EState member gives
						// UNKNOWN.
						SetState(set.GetString(i));
					}
					else if (field.Equals("download_state"))
					{
						SetDownloadState(set.GetString(i));
					}

				}
			}
		}

		public static void UpdateCopy(IncidentFile source, IncidentFile dest)
		{
			// Identifier is filled only when dest has none, so a merge keeps the existing
			// identity.
			if (string.IsNullOrEmpty(dest.Identifier))
			{
				dest.Identifier = source.Identifier;
			}

			if (!string.IsNullOrEmpty(source.Location))
			{
				dest.Location = source.Location;
			}

			// This is copied unconditionally, so a source with a default Timestamp overwrites the
			// target's value.
			dest.Timestamp = source.Timestamp;

			if (!string.IsNullOrEmpty(source.SourceEndpointId))
			{
				dest.SourceEndpointId = source.SourceEndpointId;
			}

			if (!string.IsNullOrEmpty(source.Destination))
			{
				dest.Destination = source.Destination;
			}

			if (!string.IsNullOrEmpty(source.Title))
			{
				dest.Title = source.Title;
			}

			if (!string.IsNullOrEmpty(source.Size))
			{
				dest.Size = source.Size;
			}

			if (!string.IsNullOrEmpty(source.Status))
			{
				dest.Status = source.Status;
			}

			if (!string.IsNullOrEmpty(source.Progress))
			{
				dest.Progress = source.Progress;
			}

			if (!string.IsNullOrEmpty(source.Description))
			{
				dest.Description = source.Description;
			}

			if (!string.IsNullOrEmpty(source.IncidentId))
			{
				dest.IncidentId = source.IncidentId;
			}

			// UNKNOWN marks an enum as unset, so it never replaces a known value in the target.
			if (source.DownloadState != EDownloadState.UNKNOWN)
			{
				dest.DownloadState = source.DownloadState;
			}

			if (source.State != EState.UNKNOWN)
			{
				dest.State = source.State;
			}
		}

		public enum EState
		{
			UNKNOWN,
			AVAILABLE,
			DOWNLOAD_PENDING,
			DOWNLOAD_PREPARING,
			DOWNLOADING,
			DOWNLOAD_FAILED,
			DOWNLOAD_CANCELED,
			DOWNLOAD_COMPLETE,
			UPLOADING,
			UPLOAD_FAILED,
			UPLOAD_COMPLETE
		}

		/// <summary>
		/// Neither constructor nor UpdateCopy fills this; callers set it separately.
		/// </summary>
		public Endpoint SourceEndpoint { get; set; }

		public EState State { get; set; } = EState.UNKNOWN;

		public override MessageType getMessageType()
		{
			return MessageType.Other;
		}

		public void SetState(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				State = getState(value);
			}
		}

		public static EState getState(string value)
		{
			EState state;
			// Enum.TryParse is called without ignoreCase, so "DOWNLOADING" parses but
			// "downloading" gives UNKNOWN.
			if (!Enum.TryParse(value, out state))
			{
				state = EState.UNKNOWN;
			}
			return state;
		}
	}
}
