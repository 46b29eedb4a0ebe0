using System;
using System.Text.Json.Serialization;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter;

namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
	/// <summary>
	/// Represents a call field entry of the intercom master.
	/// </summary>
	public class CallFieldEntry
	{
		/// <summary>
		/// Unique id of the call field entry.
		/// </summary>
		[JsonIgnore]
		public string Id 
		{ 
			// The SIP call id is preferred. If it is null or empty, the object number is used as
			// text; for example, ObjectId 17 gives "17". The value is derived, so it is not
			// serialized.
			get 
			{
				if (!string.IsNullOrEmpty(SipCallId))
				{
					return SipCallId;
				}

				return $"{ObjectId}"; 
			} 
		}

		/// <summary>
		/// Unique object number
		/// </summary>
		[JsonPropertyName("objectId")]		 
		public int ObjectId { get; set; }

		/// <summary>
		/// Busy status of the referenced SIP-call
		/// </summary>
		[JsonPropertyName("status")]		
		public CallFieldStatus Status { get; set;}
		
		/// <summary>
		/// Incoming or outgoing state of the referenced SIP-call
		/// </summary>
		[JsonPropertyName("incoming")]		
		public bool Incoming 
		{
			get
			{ 
				return !incoming_ ;
			}
			set
			{
				incoming_ = value;
			}
		}
		private bool incoming_;

		/// <summary>
		/// Call manager type of the referenced SIP-call
		/// </summary>
		[JsonPropertyName("callType")]		
		public CallFieldCallType CallType { get; set;}

		/// <summary>
		/// Unique id of the SIP-call's remote entity
		/// </summary>
		[JsonPropertyName("remoteEntityId"), JsonConverter(typeof(StringToStringConverter)), JsonIgnore(Condition = JsonIgnoreCondition.Never)]		
		public string RemoteEntityId 
		{ 
			get
			{
				// Null and empty both read back as an empty string, so callers never see null. The
				// setter still stores null as given.
				if (!string.IsNullOrEmpty(remoteEntityId_))
				{
					return remoteEntityId_;
				}

				return string.Empty;
			}
			set
			{
				remoteEntityId_ = value;
			}
		}
		private string remoteEntityId_;

		/// <summary>
		/// Type of the SIP-call's remote entity
		/// </summary>
		[JsonPropertyName("remoteType"), JsonConverter(typeof(RemoteTypeJsonConverter))]		
		public RemoteType RemoteEntityType { get; set;}

		/// <summary>
		/// Number of the SIP-call's remote entity
		/// </summary>
		[JsonPropertyName("remotePhoneNumber"), JsonConverter(typeof(StringToStringConverter)), JsonIgnore(Condition = JsonIgnoreCondition.Never)]		
		public string RemotePhoneNumber { get; set;} = string.Empty;

		/// <summary>
		/// Name of the SIP-call's remote entity
		/// </summary>
		[JsonPropertyName("remoteName"), JsonConverter(typeof(StringToStringConverter)), JsonIgnore(Condition = JsonIgnoreCondition.Never)]		
		public string RemoteName { get; set;} = string.Empty;

		/// <summary>
		/// Opener plug address
		/// </summary>
		[JsonPropertyName("spOpener"), JsonConverter(typeof(StringToStringConverter)), JsonIgnore(Condition = JsonIgnoreCondition.Never)]
		public string ReleaseAddress { get; set; }

		/// <summary>
		/// Light plug address
		/// </summary>
		[JsonPropertyName("spLight"), JsonConverter(typeof(StringToStringConverter)), JsonIgnore(Condition = JsonIgnoreCondition.Never)]
		public string LightAddress { get; set; }


		/// <summary>
		/// Video source plug address
		/// </summary>
		[JsonPropertyName("videoSource"), JsonConverter(typeof(StringToStringConverter)), JsonIgnore(Condition = JsonIgnoreCondition.Never)]
		public string VideoSource
		{
			get
			{
				// Like RemoteEntityId, a null or empty source reads as an empty string.
				if (!string.IsNullOrEmpty(videoSource_))
				{
					return videoSource_;
				}

				return string.Empty;
			}
			set
			{
				videoSource_ = value;
			}
		}
		private string videoSource_;

		/// <summary>
		/// Video sink plug address
		/// </summary>
		[JsonPropertyName("videoSink"), JsonConverter(typeof(StringToStringConverter)), JsonIgnore(Condition = JsonIgnoreCondition.Never)]
		public string VideoSink
		{
			get
			{
				// Like VideoSource, a null or empty sink reads as an empty string.
				if (!string.IsNullOrEmpty(videoSink_))
				{
					return videoSink_;
				}

				return string.Empty;
			}
			set
			{
				videoSink_ = value;
			}
		}

		private string videoSink_;

		/// <summary>
		/// Gets and sets the unique id of the SIP-call referenced by this call field entry.
		/// </summary>
		[JsonPropertyName("sipCallId")]
		public string SipCallId { get; set; } = string.Empty;

		/// <summary>
		/// Timestamp of the addition of the entry.
		/// </summary>
		[JsonPropertyName("time"), JsonConverter(typeof(UnixTimeStampJsonConverter))]		
		public System.DateTime TimeStamp { get; set;} = System.DateTime.Now;

		/// <inheritdoc/>
		public override string ToString()
		{
			// ReleaseAddress and LightAddress have no empty-string fallback, but a null value
			// still prints as nothing in the interpolated string.
			return $"Call [Id: '{Id}', Status: '{Status}', Incoming: '{Incoming}', Remote: '{RemoteEntityId}/{RemotePhoneNumber}/{RemoteName}', CallType: '{CallType}', Video Source '{VideoSource}', Video Sink '{VideoSink}', Opener: '{ReleaseAddress}', Light: '{LightAddress}']";
		}
	}
}
