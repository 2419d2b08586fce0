/*
 * Describes one target board: its name and code, upload speed, the avrdude protocol, programmer
 * and extra arguments, a function that maps the serial port name, and the preview control and
 * maximum size.
 */
using System;
using TemplateFiller.PinoutControls;

namespace TemplateFiller
{
    public class ArduinoBoard
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public int UploadSpeed { get; set; }
        public string AvrDudeProtocol { get; set; }
        public string AvrDudeProgrammer { get; set; }
        public string AdditionnalAvrDudeArgs { get; set; } = "";
        /// <summary>
        /// Defaults to the identity function, so a port name passes through unchanged unless a
        /// board supplies its own mapping.
        /// </summary>
        public Func<string, string> ComProvider { get; set; } = a => a;

        /// <summary>
        /// Allow to use the "usb name" option.
        /// </summary>
        public bool AllowCustomUsbName { get; set; }

        /// <summary>
        /// Gamepad support is not stored separately and always equals AllowCustomUsbName.
        /// </summary>
        public bool HasGamepadSupport => AllowCustomUsbName;

        public string Id { get; internal set; }

        public IBoard PreviewControl { get; internal set; }
        public int MaxSize { get; internal set; }
    }
}
