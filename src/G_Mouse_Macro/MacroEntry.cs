using System;

namespace G_Mouse_Macro
{
    /// <summary>
    /// The six kinds of macro that the Editor knows; each has its own setting blocks.
    /// </summary>
    public enum MacroCategory
    {
        Variant0,
        Variant1,
        Variant2,
        Variant3,
        Variant4,
        Variant5
    }

    /// <summary>
    /// One of the user's named macros. Id is its index within its category and Command the key
    /// (MainForm.BuildSlotKey) under which its data is stored.
    /// </summary>
    public class MacroEntry
    {
        public MacroCategory Category { get; set; }
        public int Id { get; set; }
        public string Command { get; set; } = "";
        public string DisplayText { get; set; } = "";
    }

    /// <summary>
    /// One setting block of the Editor. Blocks with a Slot of 0 or more store an override in that
    /// slot; the others hand their value to Apply.
    /// </summary>
    internal class MgrBlock
    {
        public string Kind = "";
        public string Title = "";
        public bool IsInteractive = true;
        public int ButtonIndex;
        public int ActionIndex;
        public string Hint = "";
        public int Slot = -1;
        public int Min;
        public int Max;
        public string Unit = "";
        public int Value;
        public Action<int>? Apply;
    }
}
