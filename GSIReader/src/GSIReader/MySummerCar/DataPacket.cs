/*
 * Holds one snapshot of player, GUI, option, vehicle and event state sent by the My Summer Car
 * mod. MySummerCarReader fills a new instance by matching each public field name against the
 * members of the decoded record. Each field's name must therefore equal the member name in the
 * datagram, and its type must match the decoded value, or FieldInfo.SetValue rejects it. Fields
 * absent from a record keep their defaults: 0, false or null.
 */
using System;

namespace GSIReader.MySummerCar
{
    /// <summary>
    /// Marked for binary serialization, the format whose class record the reader decodes.
    /// </summary>
    [Serializable]
    public class DataPacket
    {

        //General player stats
        public float PlayerUrine;
        public float PlayerDirtiness;
        public float PlayerDrunk;
        public float PlayerFatigue;
        public float PlayerThirst;
        public float PlayerStressRate;
        public float PlayerStress;
        public float PlayerRaycastDistance;
        public float PlayerNetIncome;
        public float PlayerMovementSpeed;
        public float PlayerMoney;
        /// <summary>
        /// Stored as a float, unlike the int counters further down.
        /// </summary>
        public float PlayerID; //player ID
        public float PlayerHunger;
        public float PlayerFinesDay;
        public float PlayerFines;
        public int PlayerCigarettes;
        public int PlayerCopChecksum;
        /// <summary>
        /// String fields stay null whenever the record lacks that member.
        /// </summary>
        public string PlayerBBSHandle;
        public bool PlayerCarControl;
        public string PlayerCurrentVehicle;
        public bool PlayerComputer;
        public bool PlayerDrinkOn;
        public bool PlayerHandLeft;
        public bool PlayerHandRight;
        public bool PlayerHasRatchet;
        public bool PlayerInMenu;
        public bool PlayerMuscleControl;
        public string PlayerFirstName;
        public string PlayerLastName;
        public string PlayerName;
        public bool PlayerPermaDeath;
        public bool PlayerSleeps;
        public bool PlayerStop;
        public bool PlayerVanControl;
        public bool PlayerWanted;
        //GUI
        public string GUIsubtitle;// Text at the bottom of the screen.
        public string GUIinteraction;
        public string GUIgear; //Current gear
        public bool GUIassemble; //Available to assemble?
        public bool GUIpassenger; //Passenger mod?
        public bool GUIuse;
        public bool GUIdrive; // user (looking) in the car?
        public bool GUIdisassemble; //Available to disassemble?
        public bool GUIbuy;
        //Options
        public int OptionsRenderer;
        public bool OptionsAutoClutch;
        /// <summary>
        /// The force-feedback factor and clamp are ints while the multiplier is a float, and each
        /// type must match what the datagram carries.
        /// </summary>
        public int OptionsFFBFactor;
        public int OptionsFFBClamp;
        public bool OptionsFFBInverted;
        public float OptionsFFBMultiplier;
        public bool OptionsFFB;
        public bool OptionsSteeringAid;
        public float OptionsSteeringRotAngle;
        public bool OptionsShifter;
        public bool OptionsPermaDeath;
        public bool OptionsFPSCounter;
        public bool OptionsPartNames;
        //Audio
        public bool AudioSwear;
        //Clock
        public float ClockHours;
        public float ClockMinutes;
        //Sounds
        public float SoundAmbienceMaxVol;
        public float SoundAmbienceVolume;
        public float SoundAmbienceOff;
        public float SoundAmbienceIn;
        //RPM related
        public float RPM; //Engine RPM
        public float RPMvan; //RPM counter on van
        public float RPMvalmet; //RPM counter on walmet
        public float SpeedKMH;
        public float SpeedValmet;
        public bool InterfaceMute;
        public string LeaderboardTimeMode;
        public string Version; //Game build version
        public float AmbientTemperature;
        //Tools
        public float ToolWrenchSize;
        //Time
        public int GlobalDay;
        /// <summary>
        /// The day counter is an int while the time of day is a float.
        /// </summary>
        public float GlobalTime;
        //Parking
        public float InitateWait;
        public float ParentingInterval;
        //Fuel
        public float Fuel; //Fuel amount
        //Player vehicle params
        public float CarMass; //weight
        public float ClutchWear;
        public float EngineFriction;
        public float EngineMinRPM; //idle RPM
        public float EnginePower; //Engine power
        public float EnginePowerPerCylinder;
        public float EngineTemp; //Engine temp
        public float EngineTorqPerCylinder;
        public float EngineTorque; //Engine torque
        public float EngineTorqueRPM;
        public float DeathPhysicsForce;

        //Rally event
        public float SettingsDrawDistance;
        public float SettingsFOV;
        /// <summary>
        /// The start date and the rally times below arrive as strings, so any date or time
        /// arithmetic needs parsing first.
        /// </summary>
        public string GameStartDate;
        public bool RallyDay;
        public float RadioChannel1SongTime;
        public float RadioFolkSongTime;
        public string RallyCurrentTime;
        public string RallyBestTime;
        public float SetupEventDelay;
        public bool SongImported;

        //Bolting parts onto car
        public float BoltScrewDistance;
        public float BoltingSpeed;
        public string PickedPart;

        //Save params
        public string SaveSlot;
    }
}
