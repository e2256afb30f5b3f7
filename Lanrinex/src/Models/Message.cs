/*
 * Groups server feedback into info and error lists, both created empty. MessageInfo holds one
 * entry with a type, code, field and text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace Lanrinex.Models
{
	[JsonObject]
	public class Message
	{
		[JsonProperty("infos")]
		public List<MessageInfo> Infos { get; set; } = new List<MessageInfo>();

		[JsonProperty("errors")]
		public List<MessageInfo> Errors { get; set; } = new List<MessageInfo>();
	}

	[JsonObject]
	public class MessageInfo
	{
		public MessageInfo()
		{
		}

		/// <summary>
		/// A bare message defaults to Error, while the parameterless constructor leaves Type at
		/// default(MessageType).
		/// </summary>
		public MessageInfo(string message)
		{
			Type = MessageType.Error;
			Description = message;
		}

		public MessageInfo(MessageType messageType, string message)
		{
			Type = messageType;
			Description = message;
		}

		[JsonProperty("type")]
		public MessageType Type { get; set; }
		 
		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("field")]
		public string Field { get; set; }

		[JsonProperty("text")]
		public string Description { get; set; }
	}
}
