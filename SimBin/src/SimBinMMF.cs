/*
 * Lays out the telemetry block copied from shared memory. A struct's fields follow declaration
 * order, so adding, removing or reordering one shifts every later value. SimBinManager converts
 * some raw units: rpm and maxEngineRPS are multiplied by about 9.5493, carSpeed by 3.6, and
 * engineOilPressure by 14.5038.
 */
namespace SimBin
{
    public struct SimBinMMF
    {
        /// <summary>
        /// Six leading floats that SimBinManager does not read but that still occupy space before
        /// rpm.
        /// </summary>
        public float userInput1;
        public float userInput2;
        public float userInput3;
        public float userInput4;
        public float userInput5;
        public float userInput6;

        /// <summary>
        /// Read as radians per second and converted to RPM by SimBinManager.
        /// </summary>
        public float rpm;
        public float maxEngineRPS;
        public float fuelPressure;
        public float fuel;
        public float fuelCapacityLiters;
        public float engineWaterTemp;
        public float engineOilTemp;
        public float engineOilPressure;
        public float carSpeed;
        public int numberOfLaps;
        public int completedLaps;
        public float lapTimeBest;
        public float lapTimePrevious;
        public float lapTimeCurrent;
        public int position;
        public int numCars;
        public int gear;

        /// <summary>
        /// Three readings per tyre; SimBinManager reports 1, 2 and 3 as inner, middle and outer and
        /// averages them.
        /// </summary>
        public float tirefrontleft1;
        public float tirefrontleft2;
        public float tirefrontleft3;
        public float tirefrontright1;
        public float tirefrontright2;
        public float tirefrontright3;
        public float tirerearleft1;
        public float tirerearleft2;
        public float tirerearleft3;
        public float tirerearright1;
        public float tirerearright2;
        public float tirerearright3;

        public int numPenalties;
        /// <summary>
        /// Centre of gravity position; Z is negated when passed out as car coordinates.
        /// </summary>
        public float carCGLocX;
        public float carCGLocY;
        public float carCGLocZ;
        public float pitch;
        public float yaw;
        public float roll;
        /// <summary>
        /// Lateral and vertical are read from the previous sample to build the direct suspension
        /// feedback.
        /// </summary>
        public float lateral;
        public float vertical;
        public float longitudinal;
    }
}
