/*
 * Decides when a recurring alert is due: while Started, Elapsed turns true once more than
 * AlertRecurency seconds have passed since the last reset.
 */
using System;

namespace GameReaderCommon
{
	public class AlertManager
	{
		private DateTime start;
		private bool started;
		private int alertRecurency = 100; //How many seconds it waits until alert user

		public int AlertRecurency
		{
			get => alertRecurency;
			set => alertRecurency = value;
		}

		public bool Started
		{
			get => started;
			set
			{
				if(started != value)
					start = DateTime.MinValue;
				started = value;
			}
		}
		
		/// <summary>
		/// Changing Started sets start to MinValue, so Elapsed is true right after starting and the
		/// first alert is due at once.
		/// </summary>
		public bool Elapsed => 
			started? (DateTime.Now - start).TotalSeconds > alertRecurency : false;

		public void Reset()
		{
			if (Elapsed)
				start = DateTime.Now;
		}
	}
}
