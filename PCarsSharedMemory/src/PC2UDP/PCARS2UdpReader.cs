/*
 * Each datagram the UdpReceiver base passes to Received is sorted by the packet type in its header
 * and written into the one LatestData container, overwriting the previous packet of that type and
 * stamping its arrival time. Participant and vehicle-name packets also fill per-slot name arrays,
 * skipping indexes out of range.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GameReaderCommon;
using PCarsSharedMemory.PC2.Models;
using PCarsSharedMemory.PC2UDP.Structs;

namespace PCarsSharedMemory.PC2UDP
{
    /// <summary>
    /// Listens to the UDP v2 packets from construction to Dispose and keeps the latest packet of
    /// each type in LatestData, with the time it came; running while LatestData is complete.
    /// </summary>
    public class PCARS2UdpReader : UdpReceiver, IUDPForward
    {
        public PCARS2UdpReader(int port) : base(port)
        {
            // Listening starts inside the constructor, so no separate start call is needed.
            Start();
        }

        /// <summary>
        /// One container for the object's lifetime, changed in place as packets arrive.
        /// </summary>
        public PC2UDPTelemetryContainer LatestData { get; } = new PC2UDPTelemetryContainer();

        public bool IsRunning => LatestData.IsComplete();

        public List<IPEndPoint> UDPForwardTargets { get => ForwardTargets; set => ForwardTargets = value; }

        protected override void Received(byte[] data)
        {
            // One timestamp per datagram, in local time.
            var now = DateTime.Now;
            var latest = LatestData;
            // Types 5, 6 and any above 8 match no case and are dropped without touching a
            // timestamp.
            switch (Read<PacketBase>(data).mPacketType)
            {
                case 0:
                    latest.sTelemetryData = Read<sTelemetryData>(data);
                    latest.sTelemetryDataReceived = now;
                    break;
                case 1:
                    latest.sRaceData = Read<sRaceData>(data);
                    latest.sRaceDataReceived = now;
                    break;
                case 2:
                    var participants = Read<sParticipantsData>(data);
                    // Entry i names slot sIndex[i]: if sIndex[0] is 3, slot 3 gets sName[0]; an
                    // index past the array end is skipped.
                    for (int i = 0; i < participants.sIndex.Length; i++)
                        if (participants.sIndex[i] < latest.ParticipantsData.Length)
                            latest.ParticipantsData[participants.sIndex[i]] = new ParticipantData { Name = participants.sName[i].GetName() };
                    latest.sParticipantsData = participants;
                    latest.sParticipantsDataReceived = now;
                    break;
                case 3:
                    latest.sTimingsData = Read<sTimingsData>(data);
                    latest.sTimingsDataReceived = now;
                    break;
                case 4:
                    latest.sGameStateData = Read<sGameStateData>(data);
                    latest.sGameStateDataReceived = now;
                    break;
                case 7:
                    latest.sTimeStatsData = Read<sTimeStatsData>(data);
                    latest.sTimeStatsDataReceived = now;
                    break;
                case 8:
                    // Only the per-slot vehicle names are kept from this packet, not the packet
                    // itself.
                    foreach (var vehicle in Read<sParticipantVehicleNamesData>(data).sVehicles)
                        if (vehicle.sIndex < latest.ParticipantVehiclesInfo.Length)
                            latest.ParticipantVehiclesInfo[vehicle.sIndex] = new VehicleInfo { Name = PC2Helper.getNameFromBytes(vehicle.sName) };
                    latest.sParticipantVehicleNamesDataReceived = now;
                    break;
            }
        }
    }
}
