/*
 * Defines the settings model that is saved to disk as JSON. MacroProfile is the root: it holds
 * scalar settings, dictionaries of ClickPattern and MacroSequence objects (each sequence being an
 * ordered list of MacroStep), and one OverlayStyle. Save writes the whole object graph as indented
 * JSON to settings.json inside a G-Macro folder under the user's application data. OverlayStyle
 * keeps its numbers in range through Normalize. It stores colors as text and parses them with
 * TryParseHex, falling back to fixed colors when the text cannot be read.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System.IO;

namespace G_Mouse_Macro
{
    // 바인딩 프로필 구조
    public class MacroProfile
    {
        // 모든 바인딩 데이터를 포함하는 구조체
        public int Mode { get; set; } = 0;
        public int Variant { get; set; } = 0;
        public int Repeat { get; set; } = 1;
        public int HotkeyCode { get; set; } = 9;
        public int Step { get; set; } = 32;
        /// <summary>
        /// Each dictionary and list starts empty rather than null, so a newly built profile can be
        /// read or added to without null checks.
        /// </summary>
        public Dictionary<string, int> Counters { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, ClickPattern> Profiles { get; set; } = new Dictionary<string, ClickPattern>();
        public int Threshold { get; set; } = 800;
        public Dictionary<string, Dictionary<string, int>> NestedCounters { get; set; } = new Dictionary<string, Dictionary<string, int>>();
        public Dictionary<string, MacroSequence> Sequences { get; set; } = new Dictionary<string, MacroSequence>();
        public Dictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();
        public string SelectedName { get; set; } = "#ffffff";
        /// <summary>
        /// Overlay starts as a new OverlayStyle instance, so each profile owns its own overlay
        /// settings rather than sharing one.
        /// </summary>
        public OverlayStyle Overlay { get; set; } = new OverlayStyle();
        // 바인딩 설정
        public bool IsRunning { get; set; } = false;
        public bool IsRecording { get; set; } = false;
        public string Caption { get; set; } = "G-Macro Mouse Controller";
        public string Footer { get; set; } = "1.0.0";
        public bool ShowOverlay { get; set; } = true;
        public bool IsPaused { get; set; } = false;
        public bool IsLoaded { get; set; } = false;
        public string Notes { get; set; }
        // 목록에서 켜 둔 매크로의 키 (MainForm.BuildSlotKey)
        public List<string> ActiveKeys { get; set; } = new List<string>();
        // 마우스 버튼 다섯 개에 묶인 카테고리 이름, 빈 값은 묶이지 않음
        public string[] Bindings { get; set; } = new string[5];
        public string Language { get; set; } = "English";
        // 타이밍 프리셋: 슬롯 기본값 (MainForm.ComputeDefaultSlot)
        public int MinDelay { get; set; } = 50;
        public int KeyDelay { get; set; } = 35;
        public int AltSlotValue { get; set; } = 45;
        public int ExtraDelay { get; set; } = 25;
        public string ProfileName { get; set; } = GSafeObfuscate.Runtime.StringDecryptor.Get(127);

        /// <summary>
        /// The settings file in the app's folder under the user's application data.
        /// </summary>
        public static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "G-Macro", "settings.json");

        /// <summary>
        /// Serializes every public instance property, including runtime flags such as IsRunning,
        /// IsRecording and IsPaused, and replaces any earlier file; the static FilePath is not
        /// written.
        /// </summary>
        public void Save()
        {
            // The folder is created first because File.WriteAllText throws when the directory is
            // missing; CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public class OverlayStyle
    {
        public const string GreenColorHex = "#28FF28";
        public const string BlackColorHex = "#000000";

        public static readonly string[] PresetNames = new string[] { "", "", "", "", "", "", "", "", "", "", "" };

        /// <summary>
        /// PresetCount follows the length of PresetNames, which has eleven entries, so the preset
        /// range in Normalize follows the array.
        /// </summary>
        public static int PresetCount => PresetNames.Length;

        public bool IsEnabled { get; set; } = false;
        public int PresetIndex { get; set; } = 0;
        public string PrimaryColor { get; set; } = "";
        public int Radius { get; set; } = 100;
        public int Width { get; set; } = 100;
        public int Height { get; set; } = 100;
        public int Thickness { get; set; } = 4;
        public int Gap { get; set; } = 8;
        public bool ShowDot { get; set; } = false;
        public string SecondaryColor { get; set; } = "";
        public int LineWidth { get; set; } = 2;
        public bool ShowCrosshair { get; set; } = true;
        public bool Blink { get; set; } = false;
        public int OffsetX { get; set; } = 0;
        public int OffsetY { get; set; } = 0;

        // 값 범위 보정
        public void Normalize()
        {
            // Each field is clamped to a fixed inclusive range, for example a PresetIndex of 15
            // becomes 10, a Radius of 5 becomes 10 and an OffsetX of -350 becomes -200.
            PresetIndex = Math.Clamp(PresetIndex, 0, PresetCount - 1);
            Radius = Math.Clamp(Radius, 10, 100);
            Width = Math.Clamp(Width, 40, 300);
            Height = Math.Clamp(Height, 40, 300);
            Thickness = Math.Clamp(Thickness, 0, 20);
            Gap = Math.Clamp(Gap, 2, 30);
            LineWidth = Math.Clamp(LineWidth, 1, 6);
            OffsetX = Math.Clamp(OffsetX, -200, 200);
            OffsetY = Math.Clamp(OffsetY, -200, 200);
            // Each color text goes through TryParseHex and then ToHex so the stored text takes one
            // form; text that fails to parse is cleared to the same value ResetToDefaults assigns.
            PrimaryColor = TryParseHex(PrimaryColor, out Color primary) ? ToHex(primary) : "";
            SecondaryColor = TryParseHex(SecondaryColor, out Color secondary) ? ToHex(secondary) : "";
        }

        public Color GetPrimaryColor()
        {
            // Text that is unset or malformed yields the fixed green 40,255,40.
            if (!TryParseHex(PrimaryColor, out Color color))
                return Color.FromArgb(40, 255, 40);
            return color;
        }

        public Color GetSecondaryColor()
        {
            // Text that cannot be parsed falls back to black here, not to the green that
            // TryParseHex leaves in its out value.
            if (!TryParseHex(SecondaryColor, out Color color))
                return Color.Black;
            return color;
        }

        public float ComputeExtent()
        {
            // The extent has a floor of 20. With the defaults, 4 + 8 + 2 = 14, which is raised to
            // 20; with Thickness 20 and Gap 30 it is 52.
            return Math.Max(20f, Thickness + Gap + 2f);
        }

        public static string ToHex(Color c)
        {
            return "" + c.R.ToString("") + c.G.ToString("") + c.B.ToString("");
        }

        public static bool TryParseHex(string text, out Color color)
        {
            // The out value is set to green before any check, so callers still receive a color
            // when the method returns false.
            color = Color.FromArgb(40, 255, 40);
            if (string.IsNullOrWhiteSpace(text))
                return false;

            string hex = text.Trim();
            if (hex.StartsWith(""))
                hex = hex.Substring(1);
            if (hex.Length != 6)
                return false;

            // NumberStyles.HexNumber rejects any character that is not a hex digit, and six hex
            // digits reach at most 0xFFFFFF, so the int cannot overflow.
            if (!int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int value))
                return false;

            // A value such as 28FF28 is split by shifting 16 and 8 bits and masking the low byte,
            // giving R=40, G=255, B=40.
            color = Color.FromArgb(value >> 16 & 255, value >> 8 & 255, value & 255);
            return true;
        }

        // 기본값으로 되돌리기
        public void ResetToDefaults()
        {
            // These match the property initializers, but IsEnabled is not touched, so resetting
            // the style does not turn the overlay on or off.
            PresetIndex = 0;
            PrimaryColor = "";
            Radius = 100;
            Width = 100;
            Height = 100;
            Thickness = 4;
            Gap = 8;
            ShowDot = false;
            SecondaryColor = "";
            LineWidth = 2;
            ShowCrosshair = true;
            Blink = false;
            OffsetX = 0;
            OffsetY = 0;
        }
    }


    /// <summary>
    /// Holds one step as a label and three integers, which default to an empty label and zeros.
    /// </summary>
    public class MacroStep
    {
        // 키와 마우스 버튼 바인딩을 저장하는 클래스
        public string Label { get; set; } = "";
        public int Duration { get; set; } = 0;
        public int Repeats { get; set; } = 0;
        public int Button { get; set; } = 0;


        /// <summary>
        /// All four properties are integers or immutable strings, so the copy shares no mutable
        /// state with the source step.
        /// </summary>
        public MacroStep Clone()
        {
            // 깊은 복사 메서드
            return new MacroStep
            {
                Label = this.Label,
                Duration = this.Duration,
                Repeats = this.Repeats,
                Button = this.Button
            };
        }
    }

    /// <summary>
    /// A sequence pairs an on/off flag with an ordered list of steps; a new instance starts
    /// disabled with an empty list.
    /// </summary>
    public class MacroSequence
    {
        // 여러 키/마우스 바인딩을 저장하는 클래스

        public bool IsEnabled { get; set; } = false;
        public List<MacroStep> Steps { get; set; } = new List<MacroStep>();

    }
}
