namespace ACSharedMemory.Models.Car
{
    /// <summary>
    /// The car's ui_car.json.
    /// </summary>
    public class CarInfo
    {
        public string name { get; set; }
    }
}
