/*
 * Event data carrying two arbitrary objects, Item1 and Item2, with no behaviour.
 */
using System;

namespace BelbeVik.Common
{
    public class ItemsReorderedEventArgs : EventArgs
    {
        public object Item1 { get; set; }
        public object Item2 { get; set; }
    }
}
