/*
 * Flattens one server's result into a payload holding the server ID, the numeric status and the
 * message.
 */
using GenHTTP.Api.Protocol;

namespace QuaveVik.Payloads
{
	public class MultiStatusMessage
	{
		public Guid ServerId { get; set; }
		public int Status { get; set; }
		public string Message { get; set; }

		public MultiStatusMessage(KeyValuePair<Guid, KeyValuePair<ResponseStatus, string>> response)
		{
			ServerId = response.Key;
			// The ResponseStatus enum is cast to its int value for the payload.
			Status = (int)response.Value.Key;
			Message = response.Value.Value;
		}
	}
}
