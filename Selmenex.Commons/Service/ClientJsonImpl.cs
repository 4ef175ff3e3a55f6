/*
 * Implements the connection operations against a JSON-over-HTTP service. Each public operation
 * packs its arguments into a JObject keyed by shared constants and has the injected IHttpJson
 * build a request string for a command. It then sends that string with put and converts the
 * returned JArray or JObject into lists or metadata objects. Talkgroup names pass through encode
 * before going out, and talkgroup-name lists coming back pass through decode. Each operation makes
 * one put call, holds no state beyond the IHttpJson instance, and rethrows any JsonException as
 * ServiceException with the operation's context.
 */
using Selmenex.Commons.Http;
using Selmenex.Commons.Http.Message;
using Selmenex.Commons.Session;
using Selmenex.Commons.Util;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Selmenex.Commons.Data.Incident;

namespace Selmenex.Commons.Service
{
   /// <summary>
   /// Declared without an access modifier, so the class is internal to its assembly; it overrides
   /// TimConnection's operations.
   /// </summary>
   class ClientJsonImpl : TimConnection
   {
      /// <summary>
      /// The only collaborator, stored as given by the constructor with no null check; every
      /// operation relies on it both to format the request and to send it.
      /// </summary>
      private IHttpJson mHttpJson;

      public ClientJsonImpl( IHttpJson httpJson )
      {
         this.mHttpJson = httpJson;
      }

      #region TimConnection member methods

      public override List<string> getTalkgroupsByCreator(string endpointId)
      {
         // The list starts empty, so an empty reply array produces an empty list rather than null.
         List<string> extractedTGs = new List<string>();
         try
         {
            JObject obj = new JObject();
            // The creator endpoint id goes under the CT key unencoded; only talkgroup names are
            // passed through encode.
            obj.Add(CT, endpointId);
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_CTG, obj);
            // put returns the parsed reply, which must be a JSON array of strings here; a
            // non-array reply raises InvalidCastException, which the JsonException handler below
            // does not intercept.
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               // Each returned name is URL-decoded, e.g. "Fire+Ops" becomes "Fire Ops", reversing
               // what encode does when names are sent.
               extractedTGs.Add(decode((string)result[i]));
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred creating the talkgroup list for endpoint " + endpointId, jsonEx);
         }
         return extractedTGs;
      }

      public override List<string> getAllTalkgroups()
      {
         List<string> extractedTGs = new List<string>();
         try
         {
            // The list-all command takes no arguments, so a null payload is passed instead of an
            // empty JObject.
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_ALLTG, null);
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               extractedTGs.Add(decode((string)result[i]));
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred getting all talkgroups", jsonEx);
         }
         return extractedTGs;
      }

      public override List<TalkgroupEndpoint> getAllEndpoints()
      {
         List<TalkgroupEndpoint> extractedTGs = new List<TalkgroupEndpoint>();
         try
         {
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_EP, null);
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               // Endpoint names are stored verbatim without decode, and only EndpointName is
               // filled; EndpointId and Agency keep their defaults.
               extractedTGs.Add(new TalkgroupEndpoint { EndpointName = (string)result[i] });
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred getting all endpoints", jsonEx);
         }
         return extractedTGs;
      }

      public override List<string> getAllTalkgroupsWithType(string type)
      {
         List<string> extractedTGs = new List<string>();
         try
         {
            JObject obj = new JObject();
            // The talkgroup type goes under the TP key, whereas getEndpointsWithType sends its
            // type under TY.
            obj[TP] = type;
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_TTG, obj);
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               extractedTGs.Add(decode((string)result[i]));
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred creating the talkgroup list for type " + type, jsonEx);
         }
         return extractedTGs;
      }

      public override List<string> getTalkgroupsMemberIsPartOf(string endpointId)
      {
         List<string> extractedTGs = new List<string>();
         try
         {
            JObject obj = new JObject();
            // The endpoint id is sent raw under the ID key; the reply holds talkgroup names that
            // are decoded below.
            obj[ID] = endpointId;
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_EPTG, obj);
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               extractedTGs.Add(decode((string)result[i]));
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred creating the talkgroup list for endpoint " + endpointId, jsonEx);
         }
         return extractedTGs;
      }

      public override List<TalkgroupEndpoint> getMembersInTalkgroup( String talkgroupName )
      {
         List<TalkgroupEndpoint> extractedTGs = new List<TalkgroupEndpoint>();
         try
         {
            JObject obj = new JObject();
            // The name is encoded so it matches the form the service returns in lists, e.g. "Fire
            // Ops" is sent as "Fire+Ops".
            obj[TG] = encode(talkgroupName);
            string jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_MEM, obj);
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               // Unlike the plain-string lists, each element here is an object, and the endpoint
               // id is read from its EP_ID field.
               String endpId = (string)((JObject)result[i])[EP_ID];
               // Example: "/police/unit12" splits into "", "police" and "unit12", giving Agency
               // "police" and EndpointName "unit12"; an id with fewer than two slashes raises
               // IndexOutOfRangeException, which is not a JsonException and so propagates
               // unchanged.
               String[] splitted = endpId.Split('/');
               extractedTGs.Add(new TalkgroupEndpoint { EndpointId = endpId, Agency = splitted[1], EndpointName = splitted[2] });
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred creating the members list for talkgroup " + talkgroupName, jsonEx);
         }
         return extractedTGs;
      }

      public override TalkgroupMetadata getMetadataForTalkgroup( String talkgroupName )
      {
         TalkgroupMetadata result = new TalkgroupMetadata();
         // Name echoes the caller's unencoded argument rather than any value taken from the reply.
         result.Name = talkgroupName;
         try
         {
            JObject obj = new JObject();
            obj[TG] = encode(talkgroupName);
            string jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_TGMD, obj);
            var metadata = (JObject)mHttpJson.put(jsonRequestString);

            // Property returns null for an absent key, so a reply without Type leaves type null
            // and the checks below keep UNKNOWN.
            String type = metadata.Property("Type")?.Value.Value<string>();
            EType tgType = EType.UNKNOWN;
            // Calling Equals on the literal lets a null type simply compare unequal; case is
            // ignored, so "managed" also maps to TALKGROUP_MANAGED and any other value stays
            // UNKNOWN.
            if (("MANAGED").Equals(type, StringComparison.OrdinalIgnoreCase))
            {
               tgType = EType.TALKGROUP_MANAGED;
            }
            else if (("ADHOC").Equals(type, StringComparison.OrdinalIgnoreCase))
            {
               tgType = EType.TALKGROUP_ADHOC;
            }
            // A missing Active field defaults to "no", so only "yes" in any case yields true;
            // "YES" gives true while "1" or "true" gives false.
            result.Active = (metadata.Property("Active")?.Value.Value<string>() ?? "no").Equals("yes", StringComparison.OrdinalIgnoreCase);
            // Creator stays null when the reply has no Creator field.
            result.Creator = metadata.Property("Creator")?.Value.Value<string>();
            result.Type = tgType;

         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred getting metadata for talkgroup " + talkgroupName, jsonEx);
         }
         return result;
      }

      public override List<string> getBlockingEndpoints(String endpointId)
      {
         List<string> extractedTGs = new List<string>();
         try
         {
            JObject obj = new JObject();
            obj[ID] = endpointId;
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_H8ME, obj);
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               // Entries are returned exactly as received, with no decode and no splitting into
               // agency and name.
               extractedTGs.Add((String)result[i]);
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred creating blockingEndpoints list for: " + endpointId, jsonEx);
         }
         return extractedTGs;
      }

      public override List<TalkgroupEndpoint> getBlockedEndpoints(string endpointId)
      {
         List<TalkgroupEndpoint> extractedTGs = new List<TalkgroupEndpoint>();
         try
         {
            JObject obj = new JObject();
            obj[ID] = endpointId;
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_D2ME, obj);
            var result = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < result.Count; i++)
            {
               // Here each element is a plain endpoint-id string, not an object as in
               // getMembersInTalkgroup.
               String endpId = (string)result[i];
               // Split the same way as member ids: index 1 becomes Agency and index 2
               // EndpointName, so each id needs at least two slashes.
               String[] splitted = endpId.Split('/');
               TalkgroupEndpoint newEndpoint = new TalkgroupEndpoint { EndpointId = endpId, Agency = splitted[1], EndpointName = splitted[2] };
               extractedTGs.Add(newEndpoint);
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred creating blockingEndpoints list for: " + endpointId, jsonEx);
         }
         return extractedTGs;
      }

      public override void unblockMember(string blockerId, string recipientId)
      {
         try
         {
            JObject obj = new JObject();
            // Blocker and recipient ids go under B_ID and R_ID unencoded.
            obj[B_ID] = blockerId;
            obj[R_ID] = recipientId;
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_UB_MEM, obj);
            // The reply is discarded; the call counts as successful whenever put returns without
            // throwing.
            mHttpJson.put(jsonRequestString);
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred unblocking member: " + recipientId, jsonEx);
         }
      }

      public override void createTalkgroup( String creatorEndpointId, String type, String talkgroupName )
      {
         try
         {
            JObject obj = new JObject();
            obj[CT] = creatorEndpointId;
            obj[TP] = type;
            // Creator and type are sent raw, while only the talkgroup name is URL-encoded.
            obj[TG] = encode( talkgroupName );
            String jsonRequestString = mHttpJson.createJSONRequestString( COMMAND_CRT_TG, obj );
            mHttpJson.put( jsonRequestString );
         }
         catch ( JsonException jsonEx )
         {
            throw new ServiceException( "An error occurred creating talkgroup: " + talkgroupName, jsonEx );
         }
      }

      public override void deleteTalkgroup(string talkgroupName)
      {
         try
         {
            JObject obj = new JObject();
            obj[TG] = encode(talkgroupName);
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_DEL_TG, obj);
            mHttpJson.put(jsonRequestString);
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred creating talkgroup: " + talkgroupName, jsonEx);
         }
      }

      public override void takeAllTalkgroupsOffline(string creatorEndpointId)
      {
         try
         {
            JObject obj = new JObject();
            obj[CT] = creatorEndpointId;
            // One request addresses every talkgroup of the creator; the per-talkgroup variant
            // below uses a separate command keyed by name.
            String jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_TG_OFL, obj);
            mHttpJson.put(jsonRequestString);
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred taking all TGs offline for: " + creatorEndpointId, jsonEx);
         }
      }

      public override void takeSpecificTalkgroupOffline(string talkgroupName)
      {
         try
         {
            JObject obj = new JObject();
            obj[TG] = encode(talkgroupName);
            string jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_TG_OFL2, obj);
            mHttpJson.put(jsonRequestString);
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred taking specific talkgroup offline: " + talkgroupName, jsonEx);
         }
      }

      public override void takeSpecificTalkgroupOnline(string talkgroupName)
      {
         try
         {
            JObject obj = new JObject();
            obj[TG] = encode(talkgroupName);
            string jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_TG_ONL2, obj);
            mHttpJson.put(jsonRequestString);
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred taking specific talkgroup online: " + talkgroupName, jsonEx);
         }
      }

      public override void addTalkgroupMember(String endpointId, String talkgroupName, bool isChannel)
      {
         try
         {
            JObject obj = new JObject();
            obj[TG] = encode( talkgroupName );
            obj[ID] = endpointId;
            // isChannel is written as a JSON boolean, not as a string.
            obj[CH] = isChannel;
            string jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_ADD_MEM, obj);
            mHttpJson.put(jsonRequestString);
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred adding " + endpointId + " to TG " + talkgroupName, jsonEx);
         }
      }

      public override void removeTalkgroupMember(string endpointId, string talkgroupName)
      {
         try
         {
            JObject obj = new JObject();
            obj[TG] = encode(talkgroupName);
            obj[ID] = endpointId;
            string jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_DEL_MEM, obj);
            mHttpJson.put(jsonRequestString);
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred removing " + endpointId + " from TG " + talkgroupName, jsonEx);
         }
      }

      #endregion

      /**
       * Gets metadata for the given Endpoint.
       * 
       * This object must populate the target endpointId as 
       * well as process the counts for Adhoc, Managed, and Panic
       * TGs.
       */
      public override TalkgroupEndpointMetadata getMetadataForEndpoint(string endpointId)
      {
         // EndpointId comes from the argument, so it is set even if the reply omits it.
         TalkgroupEndpointMetadata result = new TalkgroupEndpointMetadata { EndpointId = endpointId };
         try
         {
            JObject obj = new JObject();
            obj[ID] = endpointId;
            string jsonRequestString = mHttpJson.createJSONRequestString(COMMAND_LIST_EPMD, obj);
            var metadata = (JObject)mHttpJson.put(jsonRequestString);

            // Casting a missing token to int? yields null, so an absent ADHOC_ACTIVE becomes 0;
            // the same defaulting applies to every count below.
            result.AdhocActive = (int?)metadata["ADHOC_ACTIVE"] ?? 0;
            result.AdhocInactive = (int?)metadata["ADHOC_INACTIVE"] ?? 0;
            result.EpChannels = (int?)metadata["EP_CHANNELS"] ?? 0;
            // A reply without EP_STATUS reports the endpoint as "down".
            result.Status = metadata["EP_STATUS"]?.Value<string>() ?? "down";
            // Only the exact value 1 maps to true; 0, 2 or an absent field all give false.
            result.EpVnic = ((int?)metadata["EP_VNIC"] ?? 0) == 1;
            result.ManagedActive = (int?)metadata["MANAGED_ACTIVE"] ?? 0;
            result.ManagedInactive = (int?)metadata["MANAGED_INACTIVE"] ?? 0;
            result.PanicActive = (int?)metadata["PANIC_ACTIVE"] ?? 0;
            result.PanicInactive = (int?)metadata["PANIC_INACTIVE"] ?? 0;
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred getting metadata for endpoint " + endpointId, jsonEx);
         }
         return result;
      }

      public override List<TalkgroupEndpoint> getEndpointsWithType(string type)
      {
         List<TalkgroupEndpoint> result = new List<TalkgroupEndpoint>();
         try
         {
            JObject obj = new JObject();
            // Endpoint type uses the TY key rather than the TP key used for talkgroup types.
            obj[TY] = type;
            string jsonRequestString =
               mHttpJson.createJSONRequestString(COMMAND_LIST_EPTY, obj);
            var endpoints = (JArray)mHttpJson.put(jsonRequestString);
            for (int i = 0; i < endpoints.Count; i++)
            {
               // Names are stored raw, as in getAllEndpoints, with only EndpointName filled.
               result.Add(new TalkgroupEndpoint { EndpointName = (string)endpoints[i] });
            }
         }
         catch (JsonException jsonEx)
         {
            throw new ServiceException("An error occurred getting endpoints with type: " + type, jsonEx);
         }
         return result;
      }

      /**
       * Setup for a generic input/return of name across method so that 
       * we can encode/decode from a single location.
       */
      protected string encode( string name )
      {
         try
         {
            // Spaces become '+' and reserved characters become percent escapes, e.g. "A/B c"
            // becomes "A%2FB+c".
            return System.Net.WebUtility.UrlEncode(name);
         }
         catch(Exception ex)
         {
            // Failures surface as SessionException, not ServiceException; the public operations
            // catch only JsonException, so this propagates to their callers as is.
            throw new SessionException( "Couldn't encode: " + name, ex );
         }
      }

      protected string decode( string name )
      {
         try
         {
            // The inverse of encode: "A%2FB+c" decodes back to "A/B c".
            return System.Net.WebUtility.UrlDecode(name);
         }
         catch (Exception ex)
         {
            throw new SessionException("Couldn't decode: " + name, ex);
         }
      }
   }
}
