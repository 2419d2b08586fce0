/*
 * Works out which template entry uses each pin of a board, sets each pin label's usage text and
 * colour group, and flags entries whose pin is already taken. Update first clears every entry's
 * Conflict, then visits the board's pins in numeric order. For each pin, enabled pin-type entries
 * whose Value names that pin claim it first, and the board's predefined pin lists for active
 * entries come after them. The groupId map is shared across all pins, so a group keeps one number
 * for the whole board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WoteverCommon.Extensions.DictionnaryExtensions;

namespace TemplateFiller.PinoutControls
{
    public static class BoardExtensions
    {
        public static void Update(this IBoard board, List<TemplateEntry> data)
        {
            data.Where(i => i != null).ToList().ForEach(i => i.Conflict = null);
            Dictionary<string, int> groupId = new Dictionary<string, int>();
            // This query is lazy, so it runs again for each pin. It keeps only active entries that
            // list pins for this board's Code.
            var predefined = data.Where(i => i!=null && i.PinList.ContainsKey(board.Code) && i.Active).Select(i => new PredefinedPins { Group = i.Group, Pins = i.PinList[board.Code], Entry = i });

            // Pin names must parse as integers. Sorting by value puts "10" after "9", and a
            // non-numeric key makes int.Parse throw.
            foreach (KeyValuePair<string, PinLabel> p in board.PinsControls.OrderBy(i=> int.Parse(i.Key)))
            {
                IEnumerable<TemplateEntry> items = data.Where(i => i != null && i.Type?.StartsWith("pin") == true && i.Value == p.Key && i.IsEnabled);
                bool done = false;
                foreach(TemplateEntry item in items)
                {
                    if (!done)
                    {
                        done = true;
                        // Groups are numbered in the order they first claim a pin. Groups "a",
                        // "b", "a" get 0, 1, 0.
                        int groupNumber = groupId.GetOrAdd(item.Group, () => groupId.Count);
                        // A type such as "pin;LED" shows "LED" on the label. A type with no ';'
                        // shows the entry's Name.
                        if (item.Type.Contains(";"))
                            p.Value.Usage = item.Type.Split(';')[1];
                        else
                            p.Value.Usage = item.Name;
                        item.Conflict = null;
                        p.Value.GroupNumber = groupNumber;
                    }
                    else
                        item.Conflict = "Pin already in use for " + p.Value.Usage;
                }
                // The done flag is shared with the loop above, so a predefined mapping only labels
                // a pin that no pin-type entry has claimed. Otherwise it marks its own entry as a
                // conflict.
                foreach (PredefinedPins item in predefined)
                    foreach (KeyValuePair<string, string> ip in item.Pins)
                        
                        if (ip.Key == p.Key)
                        {
                            if (!done)
                            {
                                done = true;
                                int groupNumber = groupId.GetOrAdd(item.Group, () => groupId.Count);
                                p.Value.GroupNumber = groupNumber;
                                done = true;
                                p.Value.Usage = ip.Value;
                            }else
                                item.Entry.Conflict = "Pin already in use for " + p.Value.Usage;
                        }
                // A pin that nothing claimed gets its label cleared, so text left from an earlier
                // Update does not stay.
                if (!done)
                    p.Value.Usage = null;
            }
        }
        /// <summary>
        /// Holds one active entry's pin map for the current board, together with its group and the
        /// entry itself, so conflicts can be written back to that entry.
        /// </summary>
        class PredefinedPins
        {
            public string Group;
            public Dictionary<string, string> Pins { get; internal set; }
            public TemplateEntry Entry { get; internal set; }
        }
    }
}
