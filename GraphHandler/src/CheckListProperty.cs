/*
 * Holds one checklist entry: its name, when it was checked, and whether it is checked.
 */
using System;

namespace GraphHandler
{
    public class CheckListProperty
    {
        public string displayName { get; set; }
        public string checkedDateTime { get; set; }
        public Boolean isChecked { get; set; }

    }
}
