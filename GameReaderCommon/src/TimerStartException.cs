/*
 * An ApplicationException type that carries only a message.
 */
using System;

namespace GameReaderCommon
{
	public class TimerStartException : ApplicationException
	{
		public TimerStartException(string message) : base(message)
		{
		}
	}
}
