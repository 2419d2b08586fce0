/*
 * Adapters wrap a TemplateEntry and turn its string Value into a typed value for editing, writing
 * each change straight back into the entry. AdapterBase routes Value through a virtual
 * GetValue/SetValue pair and skips the write when the new value equals the current one. Subclasses
 * override that pair for booleans stored as "1"/"0" and for integers. PinAdapter adds a disabled
 * state stored as -1, ListAdapter parses its options from ListValues, and IsActive lets the entry
 * ask whether it is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TemplateFiller.PinoutControls;

namespace TemplateFiller
{
    public class BoolAdapter : AdapterBase
    {
        public BoolAdapter(TemplateEntry entry) : base(entry)
        {
        }

        protected override void SetValue(object res)
        {
            // Anything other than a boxed true, including null or a string, stores "0".
            entry.Value = res is bool && ((bool)res) ? "1" : "0";
        }

        protected override object GetValue()
        {
            // Only the exact string "1" reads as true, and null or any other text reads as false.
            return entry.Value == "1";
        }

        public override bool IsActive
        {
            get
            {
                return entry.Value == "1";
            }
        }
    }

    public class PinAdapter : IntAdapter
    {
        public PinAdapter(TemplateEntry entry) : base(entry)
        {
        }

        public bool CanBeDisabled
        {
            get
            {
                // A negative Min is what allows the pin to be switched off to the -1 value.
                return Min < 0;
            }
        }

        public bool Enabled
        {
            get
            {
                return entry.Value != "-1";
            }
            set
            {
                if (Enabled == value) return;
                // Disabling stores "-1". Re-enabling restores DefaultValue, not the pin that was
                // set before.
                entry.Value = value ? entry.DefaultValue : "-1";
            }
        }

        public int PinValue
        {
            get
            {
                // A disabled pin reports DefaultValue rather than -1, and an unparsable Value also
                // falls back to DefaultValue. DefaultValue must therefore parse as an int, or
                // int.Parse throws.
                if (!Enabled)
                {
                    return int.Parse(entry.DefaultValue);
                }

                int outVal;
                if (!int.TryParse(entry.Value, out outVal))
                {
                    return int.Parse(entry.DefaultValue);
                }
                return int.Parse(entry.Value);               
            }

            set
            {
                // On a disabled pin whose DefaultValue equals the new number, the comparison
                // matches and returns early. For example, if DefaultValue is "5", setting 5 leaves
                // Value at "-1".
                if (PinValue == value) return;
                entry.Value = value.ToString();
            }
        }
    }

    public class ListAdapter : AdapterBase
    {
        public ListAdapter(TemplateEntry entry) : base(entry)
        {
        }

        public List<KeyValuePair<string, string>> Values
        {
            get
            {
                // ListValues holds items separated by ';' with a ',' between the first and second
                // parts. For example, "0,Off;1,On" yields (0,Off) and (1,On). ListValues must be
                // non-null, and an item without a comma throws on index [1].
                return entry.ListValues.Split(';').Select(i => new KeyValuePair<string, string>(i.Split(',')[0], i.Split(',')[1])).ToList();
            }
        }

        public int Min
        {
            get
            {
                return entry.Min;
            }
        }

        public int? Max
        {
            get
            {
                return entry.Max;
            }
        }

        /// <summary>
        /// Hides the base object Value with a string property that writes entry.Value directly
        /// instead of going through SetValue. Unlike the base setter, it can therefore store null.
        /// </summary>
        public new string Value
        {
            get
            {
                return entry.Value;
            }
            set
            {
                if (string.Equals(Value, value, StringComparison.Ordinal)) return;
                entry.Value = value;
            }
        }
    }

    public class IntAdapter : AdapterBase
    {
        public IntAdapter(TemplateEntry entry) : base(entry)
        {
        }

        public int Min
        {
            get
            {
                return entry.Min;
            }
        }

        public int? Max
        {
            get
            {
                return entry.Max;
            }
        }

        protected override void SetValue(object res)
        {
            // A number is reformatted before it is stored, so " 42" becomes "42", while
            // non-numeric text stores "0". A null res throws on ToString.
            string val = res.ToString();
            int outVal;
            if (Int32.TryParse(val, out outVal))
            {
                entry.Value = outVal.ToString();
            }
            else
                entry.Value = "0";
        }

        protected override object GetValue()
        {
            string val = entry.Value;
            int outVal;
            // A null, empty or non-numeric Value reads as 0, so IntValue never fails on bad text.
            if (Int32.TryParse(val,out outVal))
            {
                return outVal;
            }
            else
                return 0;
        }

        public int IntValue
        {
            get
            {
                return (int)GetValue();
            }
            set
            {
                if (IntValue == value) return;
                SetValue(value);
            }
        }
    }

    public class AdapterBase : System.ComponentModel.INotifyPropertyChanged
    {
        protected TemplateEntry entry;

        /// <summary>
        /// Entries always count as active unless an adapter overrides this, as BoolAdapter does
        /// with its stored flag.
        /// </summary>
        public virtual bool IsActive => true;
        public AdapterBase(TemplateEntry entry)
        {
            this.entry = entry;
        }

        protected virtual object GetValue()
        {
            return entry.Value;
        }

        protected virtual void SetValue(object res)
        {
            // A null is ignored and leaves the previous Value in place. Any other object is stored
            // via ToString.
            if(res!=null) entry.Value = res?.ToString();
        }

        public object Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                // object.Equals compares boxed values by content, so assigning a value equal to
                // the current one causes no write.
                if (Equals(Value, value)) return;
                SetValue(value);
            }
        }
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
