/*
 * Holds seven settable numeric settings with defaults (Count 9, Retries 2, the rest zero) and has
 * no behavior of its own.
 */
using System.Windows.Forms;

namespace G_Mouse_Macro
{
    public class ClickPattern
    {
        public int MinDelay { get; set; } = 0;
        public int MaxDelay { get; set; } = 0;
        public int Jitter { get; set; } = 0;
        public double Factor { get; set; } = 0;
        public int Count { get; set; } = 9;
        public int Spacing { get; set; } = 0;
        public int Retries { get; set; } = 2;
    }
}
