/*
 * Carries an error type and message to an action's ErrorCallback. Both values are set only by the
 * constructor, and ToString formats them for logging.
 */
using System;

namespace WelriTra
{
	public class ErrorResponse
	{
		public ErrorResponse (ErrorType type, string message)
		{
			Type = type;
			Message = message;
		}

		public ErrorType Type {get; private set;}
		public string Message {get; private set;}

		public override string ToString ()
		{
			return string.Format ("[ErrorResponse: Type={0}, Message={1}]", Type, Message);
		}
	}

}
