/*
 * Holds plain, settable snapshots of Live for Speed telemetry copied from the InSimDotNet OutGauge
 * and OutSim event args. OutGaugeEventArgsEx fills all of its properties from one OutGauge packet.
 * LFSData extends it with OutSim motion values plus lap and status packets. OutSimEventArgsEx
 * copies an OutSim packet on its own.
 */
using InSimDotNet.Out;
using InSimDotNet.Packets;
using System;

namespace LFSReader
{
	/// <summary>
	/// http://en.lfsmanual.net/wiki/OutGauge
	/// </summary>
	public class OutGaugeEventArgsEx
	{
		/// <summary>
		/// Leaves every property at its default value.
		/// </summary>
		public OutGaugeEventArgsEx()
		{
		}
		/// <summary>
		/// Copies each value through the setters, so the snapshot can be edited without touching
		/// the source args.
		/// </summary>
		public OutGaugeEventArgsEx(OutGaugeEventArgs source)
		{
			this.Display1 = source.Display1;
			this.Clutch = source.Clutch;
			this.Brake = source.Brake;
			this.Throttle = source.Throttle;
			this.ShowLights = source.ShowLights;
			this.DashLights = source.DashLights;
			this.OilTemp = source.OilTemp;
			this.OilPressure = source.OilPressure;
			this.Display2 = source.Display2;
			this.Fuel = source.Fuel;
			this.Turbo = source.Turbo;
			this.RPM = source.RPM;
			this.Speed = source.Speed;
			this.PLID = source.PLID;
			this.Gear = source.Gear;
			this.Flags = source.Flags;
			this.Car = source.Car;
			this.Time = source.Time;
			this.EngTemp = source.EngTemp;
			this.ID = source.ID;
		}
		public float Brake { get; set; }
		public string Car { get; set; }
		public float Clutch { get; set; }
		public DashLightFlags DashLights { get; set; }
		public string Display1 { get; set; }
		public string Display2 { get; set; }
		public float EngTemp { get; set; }
		public OutGaugeFlags Flags { get; set; }
		public float Fuel { get; set; }
		public byte Gear { get; set; }
		public int ID { get; set; }
		public float OilPressure { get; set; }
		public float OilTemp { get; set; }
		public byte PLID { get; set; }
		public float RPM { get; set; }
		public DashLightFlags ShowLights { get; set; }
		public float Speed { get; set; }
		public float Throttle { get; set; }
		public TimeSpan Time { get; set; }
		public float Turbo { get; set; }
	}

	public class LFSData : OutGaugeEventArgsEx
	{
		public LFSData()
		{
		}
		/// <summary>
		/// A null outsim leaves the motion vectors and angles at their defaults. Time always comes
		/// from the OutGauge source, because OutSim's Time is not copied here.
		/// </summary>
		public LFSData(OutGaugeEventArgs source, OutSimEventArgs outsim) : base(source)
		{
			if (outsim != null)
			{
				this.AngVel = outsim.AngVel;
				this.Heading = outsim.Heading;
				this.Pitch = outsim.Pitch;
				this.Roll = outsim.Roll;
				this.Accel = outsim.Accel;
				this.Vel = outsim.Vel;
				this.Pos = outsim.Pos;
				// When OutSim data is present, its ID replaces the OutGauge ID set by the base
				// constructor.
				this.ID = outsim.ID;
			}
		}
		public InSimDotNet.Vector AngVel
		{
			get;
			set;
		}
		public float Heading
		{
			get;
			set;
		}
		public float Pitch
		{
			get;
			set;
		}
		public float Roll
		{
			get;
			set;
		}
		public InSimDotNet.Vector Accel
		{
			get;
			set;
		}
		public InSimDotNet.Vector Vel
		{
			get;
			set;
		}
		public InSimDotNet.Vec Pos
		{
			get;
			set;
		}
		/// <summary>
		/// LapData and StatusData are not set by either constructor and stay null until they are
		/// assigned.
		/// </summary>
		public IS_LAP LapData
		{
			get;
			set;
		}
		public IS_STA StatusData
		{
			get;
			set;
		}
	}

	public class OutSimEventArgsEx
	{
		public OutSimEventArgsEx()
		{
		}
		/// <summary>
		/// Unlike LFSData, this constructor has no null check, so a null argument throws
		/// NullReferenceException. It also copies Time from OutSim.
		/// </summary>
		public OutSimEventArgsEx(OutSimEventArgs outsim)
		{
			this.Time = outsim.Time;
			this.AngVel = outsim.AngVel;
			this.Heading = outsim.Heading;
			this.Pitch = outsim.Pitch;
			this.Roll = outsim.Roll;
			this.Accel = outsim.Accel;
			this.Vel = outsim.Vel;
			this.Pos = outsim.Pos;
			this.ID = outsim.ID;
		}
		public TimeSpan Time { get; set; }
		public InSimDotNet.Vector AngVel { get; set; }
		public float Heading { get; set; }
		public float Pitch { get; set; }
		public float Roll { get; set; }
		public InSimDotNet.Vector Accel { get; set; }
		public InSimDotNet.Vector Vel { get; set; }
		public InSimDotNet.Vec Pos { get; set; }
		public int ID { get; set; }

	}
}
