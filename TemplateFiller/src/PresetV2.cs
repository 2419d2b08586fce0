/*
 * A saved configuration made of a list of template entries plus the serial port, board id, title
 * and custom USB name settings.
 */
using System;
using System.Collections.Generic;

namespace TemplateFiller
{
    public class PresetV2
    {
        public string Version = "2";        
        public List<TemplateEntry> Content { get; set; }
        public string SerialPort { get; set; }
        public string BoardId { get; set; }
        public string Title { get; set; }

        public bool UseCustomName { get; set; }
        /// <summary>
        /// Starts at 1000 when no value is assigned.
        /// </summary>
        public double CustomPid { get; set; } = 1000;
    }
}
