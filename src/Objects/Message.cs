namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Represents a user message with optional title and content
	/// </summary>
	public class Message
	{
		/// <summary>
		/// Title and content are optional, as stated in the class summary.
		/// </summary>
		public string Title { get; set; }
		public string Content { get; set; }
		public MessageType Type { get; set; }

		public Message()
		{
		}
	}
}
