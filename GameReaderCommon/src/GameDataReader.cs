/*
 * Describes tracks and cars by name and picture, warns when a UDP port already has a listener, and
 * resends raw datagrams to a list of endpoints. UDPChecker remembers its last result, so the
 * warning appears once each time a port goes from free to busy, not on every poll. UDPFordarder
 * sends each payload to every ForwardTargets entry in parallel. It takes a UdpClient per
 * "address|port" key from a dictionary shared across calls, and it logs a failing target instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using GameReaderCommon.Feedback;
using WoteverCommon;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using WoteverCommon.Extensions;

namespace GameReaderCommon
{
	public class GameTrack
	{
		public string Name { get; set; }  // e.g. "Watkins_Glen_International"
		public string TrackCode { get; set; }  // e.g. "Summit Point - Raceway"
		public string Track { get; set; }  // e.g. "Summit Point"
		public string TrackConfig { get; set; } // e.g. "Raceway"
		public byte[] Picture { get; set; }
	}



	public class GameCar
	{
		public string Name { get; set; }
		public byte[] Picture { get; set; }
	}


	/// <summary>
	/// Simple udp checker
	/// </summary>
	public class UDPChecker
	{
		/// <summary>
		/// Result of the previous IsBusy call, shared by every port this instance checks; the
		/// dialog only shows when this changes from false to true.
		/// </summary>
		bool busy = false;
		public bool IsBusy(int port)
		{
			var busy = IPGlobalProperties
				.GetIPGlobalProperties()
				.GetActiveUdpListeners().Where(p => p.Port == port).Count() == 1;

			// Example: polls returning busy, busy, free, busy show the message on the first and
			// fourth calls only, because the assignment below clears the memory once the port
			// frees.
			if (busy && !this.busy)
			{
				System.Windows.MessageBox.Show("UDP port " + port + " is already in use, please stop any other application using it", "SimHub", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				SimHub.Logging.Current.Error("UDP port " + port + " is already in use, please stop any other application using it");
				this.busy = true;
			}

			this.busy = busy;
			return this.busy;
		}
	}

	public class UDPFordarder
	{
		public List<IPEndPoint> ForwardTargets { get; set; } = new List<IPEndPoint>();

		Dictionary<string, UdpClient> clients = new Dictionary<string, UdpClient>();

		public void Forward(byte[] data)
		{
			if (ForwardTargets.Count > 0)
			{
				Parallel.ForEach(ForwardTargets, target =>
				{
					try
					{
						// The key joins the address text and the port with "|", so a client is
						// looked up or created for each distinct endpoint; an exception for one
						// target is logged and the other targets still get the data.
						var client = clients.GetOrAdd(target.Address.ToString() + "|" + target.Port, () => new UdpClient(target.Address.ToString(), target.Port), true);

						client.Send(data, data.Length);
					}
					catch (Exception e)
					{
						SimHub.Logging.Current.Error(e);
					}
				});
			}
		}
	}
}
