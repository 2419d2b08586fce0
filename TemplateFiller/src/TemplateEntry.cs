/*
 * Models one configurable template entry that is read from and written to JSON through a custom
 * converter, with unknown JSON fields kept in an extension dictionary. Its Type string selects
 * which adapter wraps it, and Active asks that adapter whether the entry counts as switched on.
 * Methods named after Json.NET's ShouldSerialize convention keep default values out: UniqueId only
 * for the uniqueid type, Min only when nonzero, and IsInput only when true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TemplateFiller
{
    [JsonConverter(typeof(TemplateEntryConverter))]
    public class TemplateEntry : INotifyPropertyChanged
    {
        public TemplateEntry()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every instance gets a fresh Guid at construction. Entries read from JSON without the
        /// field therefore get a new id each time they are loaded.
        /// </summary>
        public Guid UniqueId { get; set; } = Guid.NewGuid();

        public bool ShouldSerializeUniqueId()
        {
            return Type == "uniqueid";
        }

        [JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
        public string Group { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SubGroup { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DefaultValue { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Template { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Condition { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        /// <summary>
        /// Fields of the sketch JSON this class does not know, written back as they were.
        /// </summary>
        [JsonExtensionData]
        IDictionary<string, JToken> otherFields;
        [JsonIgnore]
        public bool IsEnabled { get; set; }
        [JsonIgnore]
        public string Conflict { get; set; }

        [JsonIgnore]
        public AdapterBase Adapter
        {
            // Builds a new adapter on every read, so adapters are never shared between reads.
            // Types are checked in this order: bool, any type starting with "pin" (for example
            // "pinout"), int, list. Anything else, including a null Type, gets the base adapter.
            get
            {
                if (Type == "bool")
                {
                    return new BoolAdapter(this);
                }
                if (Type != null && Type.StartsWith("pin"))
                {
                    return new PinAdapter(this);
                }
                
                if (Type == "int")
                {
                    return new IntAdapter(this);
                }
                if (Type == "list")
                {
                    return new ListAdapter(this);
                }
                return new AdapterBase(this);
            }
        }

        public int Min { get; set; } = 0;
        /// <summary>
        /// Leaves out the default Min of 0, so only nonzero minimums reach the JSON.
        /// </summary>
        public bool ShouldSerializeMin()
        {
            return Min != 0;
        }

        [JsonProperty(NullValueHandling=NullValueHandling.Ignore)]
        public int? Max { get; set; } = null;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ListValues { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Pins { get; set; }
        bool _isInput;

        [JsonIgnore]
        public bool Active
        {
            get
            {
                // Computed on each read from a freshly built adapter, so it follows the current
                // Type and Value.
                return Adapter.IsActive;
            }
        }

        [JsonIgnore]
        public Dictionary<string, Dictionary<string, string>> PinList
        {
            get
            {
                // Parses Pins in the form name:key,value;key,value|name:... into nested
                // dictionaries. For example, "A:x,1;y,2|B:z,3" gives A→{x:1, y:2} and B→{z:3}. A
                // null Pins gives an empty result, empty segments between bars are skipped, and a
                // repeated name or key throws from Dictionary.Add.
                Dictionary<string, Dictionary<string, string>> pinList = new Dictionary<string, Dictionary<string, string>>();
                foreach (var pin in (Pins ?? "").Split('|'))
                {
                    if(!string.IsNullOrEmpty(pin))pinList.Add(pin.Split(':')[0], pin.Split(':')[1].Split(';').Select(i => i.Split(',')).ToDictionary(i => i[0], i => i[1]));
                }
                return pinList;
            }
        }

        /// <summary>
        /// Inputs pins
        /// </summary>
        public bool IsInput { get => _isInput; set { _isInput = value; } }

        /// <summary>
        /// Keeps IsInput out of the JSON unless it is true.
        /// </summary>
        public bool ShouldSerializeIsInput()
        {
            return IsInput == true;
        }
    }
}
