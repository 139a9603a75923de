/*
 * Record for one invitation: its status, the sender's ID and Friend object, the recipient IDs, the
 * room and the movie, all held as strings apart from the status.
 */
using System.Collections.Generic;

namespace BRITENEX.DataModel
{
	public class Invitation
	{
		/// <summary>
		/// The values are set explicitly, so the numbers stay fixed if members are reordered.
		/// </summary>
		public enum Action_type
		{
			SENT = 0,
			RECEIVED = 1,
			ACCEPTED = 2,
			DECLINED = 3,
			PROCESSED = 4
		}

		public Action_type Status { get; set; }
		public string ID { get; set; }
		public string Message { get; set; }
		public string From { get; set; }
		public Friend Sender { get; set; }
		public List<string> To { get; set; }
		public string Room { get; set; }
		public string Movie { get; set; }
        public string CreatedTime { get; set; }

		public Invitation()
		{
			// Starts empty rather than null, so callers can add recipients straight away.
			To = new List<string>();
			Message = "Hi, would you like to join me ?";
		}
	}
}
