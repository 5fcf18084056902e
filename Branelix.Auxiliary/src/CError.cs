/*
 * Exception carrying a severity (Error unless a constructor sets another) and an optional
 * user-facing message, empty by default. Every constructor chains down to the message-only one.
 */
using System;
using Branelix.Zalsazo.LogicalRepresentation;


namespace Branelix.Auxiliary
{
	/// <summary>
	/// Класс системного эксепшена.
	/// </summary>
    public class CError : Exception
    {

        public readonly MessageType ExceptionType = MessageType.Error;
        

        public string UserMessage { get; } = "";

        public CError(string message)
			: base(message)
        {

        }

        public CError(string message, string uMessage)
			: this(message)
        {
            UserMessage = uMessage;
        }

        public CError(string message, MessageType type)
            : this(message)
        {
            ExceptionType = type;
        }

        public CError(string message, string uMessage, MessageType type)
            : this(message, uMessage)
        {
            ExceptionType = type;
        }

        public override string ToString()
        {
            // CRLF is replaced before a lone LF, so each Windows line break becomes one tab rather
            // than a leftover CR plus a tab. This keeps the whole message on the header line.
            var message = Message.Replace("\r\n", "\t");
            message = message.Replace("\n", "\t");
            var methodName = TargetSite != null ? TargetSite.Name : "";
            return string.Format("{0}  [{1}{2}] {3} \r\n {4}", ExceptionType.ToString(), Source, methodName, message, StackTrace);
        }
	}
}
