using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ACSharedMemory.Models.Car
{
    /// <summary>
    /// A car of the game's content\cars folder: Model is the folder name, CarInfo its
    /// ui\ui_car.json. A car without that file is missing and is named after its folder.
    /// </summary>
    public class CarDesc
    {
        string folder;

        public CarInfo CarInfo { get; set; }
        public string Model { get; set; }
        public string AsReportedCarModel { get; set; }
        public bool IsMissing { get; set; }

        public static CarDesc FromModel(string acPath, string model)
        {
            var folder = Path.Combine(acPath, "content", "cars", model);
            var info = Path.Combine(folder, "ui", "ui_car.json");
            var missing = !File.Exists(info);
            return new CarDesc
            {
                folder = folder,
                Model = model,
                IsMissing = missing,
                CarInfo = missing ? new CarInfo { name = model } : JsonConvert.DeserializeObject<CarInfo>(File.ReadAllText(info))
            };
        }

        /// <summary>
        /// The preview of the car's first skin that has one, or null.
        /// </summary>
        public byte[] GetCarPreview()
        {
            var skins = folder == null ? null : Path.Combine(folder, "skins");
            var preview = skins != null && Directory.Exists(skins)
                ? Directory.GetDirectories(skins).OrderBy(i => i).Select(i => Path.Combine(i, "preview.jpg")).FirstOrDefault(File.Exists)
                : null;
            return preview == null ? null : File.ReadAllBytes(preview);
        }
    }
}
