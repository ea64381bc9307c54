using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GSafeObfuscate.Runtime;

namespace G_Mouse_Macro;

public partial class MainForm : Form
{
  private sealed partial class ConfirmDialogState
  {
    internal void 
ApplyRelaxedPreset
(
object
 s, 
System.EventArgs
 e)
    {
      this.Main.minDelay = 50;
      this.Main.keyDelay = 35;
      this.Main.altSlotValue = 45;
      this.Main.extraDelay = 25;
      this.Main.profileName = 
GSafeObfuscate.Runtime.StringDecryptor.Get
(127);
      this.Dialog.DialogResult = 
System.Windows.Forms.DialogResult.OK
;
    }

    internal void 
ApplyFastPreset
(
object
 s, 
System.EventArgs
 e)
    {
      this.Main.minDelay = 10;
      this.Main.keyDelay = 10;
      this.Main.altSlotValue = 12;
      this.Main.extraDelay = 0;
      this.Main.profileName = 
GSafeObfuscate.Runtime.StringDecryptor.Get
(409);
      this.Dialog.DialogResult = 
System.Windows.Forms.DialogResult.OK
;
    }
  }

  private sealed class MainLayoutHandlers
  {
    public Control Host;

    public CardPanel TopPanel;

    public CardPanel BodyPanel;

    public MainForm Main;

    public List<FlatButton> FooterButtons;

    public Label Hint;

    public FlatButton ConfirmButton;

    public FlatButton DiscardButton;

    internal void 
LayoutTopPanels
()
    {
      int
       width = this.Host.ClientSize.Width, 
height
 = this.Host.ClientSize.Height;
      this.TopPanel.SetBounds(0, 0, 
width
, 104);
      this.BodyPanel.SetBounds(0, 
104
 + 20, 
width
, 
System.Math
.Max(360, 
height
 - 104 - 
DefaultSlotValue
));
 
    }

    internal void 
OnCategoryChanged
(
object
 s, 
System.EventArgs
 e)
    {
      if (this.Main.suppressChange || this.Main.isInitializing)
       
return
;

      int
 
index = this.Main.categoryDropdown.SelectedIndex;

      if (
index < 0 || index >= this.Main.listedCategories.Count
)
       
return
;

      MacroCategory
 
category = this.Main.listedCategories[index];

      if (
category == this.Main.currentCategory
)
       
return
;

      int
 
entryIndex = this.Main.GetCategoryIndex(
category
);

      if (
!this.Main.IsEntryEnabled(
category
, 
entryIndex
)
)
       
entryIndex = this.Main.FindEnabledIndex(
category
);

      if (
entryIndex < 
0
)
       
entryIndex = 
0
;

      this.Main.SelectEntry(
category
, 
entryIndex
);
    }

    internal void 
OnEntryChanged
(
object
 s, 
System.EventArgs
 e)
    {
      if (this.Main.suppressChange || this.Main.isInitializing)
       
return
;

      int
 
index = this.Main.entryDropdown.SelectedIndex;

      if (
index < 0 || index >= this.Main.macroIndexes.Count
)
       
return
;

      if (this.Main.macroIndexes[
index
] == this.Main.GetCategoryIndex(
this.Main.currentCategory
))
       
return
;

      this.Main.SelectEntry(
this.Main.currentCategory, this.Main.macroIndexes[
index
]);
    }

    internal void 
OnEnableToggled
(
object
 s, 
System.EventArgs
 e)
    {
      if (this.Main.suppressChange)
       
return
;

      this.Main.isRunning = this.Main.enableToggle.IsOn;

      this.Main.RenderRows(
false
);
    }

    internal void 
ApplyExplorerTheme
(
object
 s, 
System.EventArgs
 e)
    {
      try
      {
        MainForm.SetWindowTheme(this.Main.blockPanel.Handle, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(1760), null);
      }
      catch
      {
      }
    }
    
    internal FlatButton 
AddFooterButton
(
string
 key, Color col, Action 
click
)
    {
      var
       
invoker = new ButtonClickInvoker()
      {
        Callback = 
click
      };

      var
 
button = this.Main.CreateFlatButton(this.BodyPanel, key, 
0
, 0, 
120
, 34, col, null);

      button.Click += 
invoker.OnButtonClick
;

      this.FooterButtons.Add(
button
);

      return
 
button
;
    }

    internal void 
AddKeyStep
()
    {
      
this.Main.AddMacro(new MacroStep()
      {
        Label = 
GSafeObfuscate.Runtime.StringDecryptor.Get
(208),
        Duration = 
81,
        Repeats = 
0,
        Button = 
10
      }
      );
    }

    internal void 
AddClickStep
()
    {
      
this.Main.AddMacro(new MacroStep()
      {
        Label = 
GSafeObfuscate.Runtime.StringDecryptor.Get
(207),
        Duration = 
0,
        Repeats = 
0,
        Button = 
10
      }
      );
    }

    internal void 
AddMoveStep
()
    {
      
this.Main.AddMacro(new MacroStep()
      {
        Label = 
GSafeObfuscate.Runtime.StringDecryptor.Get
(209),
        Duration = 
0,
        Repeats = 
10,
        Button = 
10
      }
      );
    }

    internal void 
AddPauseStep
()
    {
      
this.Main.AddMacro(new MacroStep()
      {
        Label = 
GSafeObfuscate.Runtime.StringDecryptor.Get
(210),
        Duration = 
50
      }
      );
    }

    internal void 
AddRepeatBlock
()
    {
      
this.Main.macroSteps.Add(new MacroStep()
      {
        Label = 
GSafeObfuscate.Runtime.StringDecryptor.Get
(211),
        Duration = 
2
      }
      );

      this.Main.macroSteps.Add(new MacroStep()
      {
        Label = 

GSafeObfuscate.Runtime.StringDecryptor.Get
(212)
      }
      );

      this.Main.RenderRows(
true
);
    }

    internal void 
OnDiscardClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Main.DeleteMacro();
    }

    internal void 
OnConfirmClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Main.CommitEdits();
    }

    internal void 
LayoutFooter
()
    {
      int
       width = this.BodyPanel.ClientSize.Width, 
height
 = this.BodyPanel.ClientSize.Height;
      this.Main.enableToggle.Left = 
width
 - 
Margin
 - this.Main.enableToggle.Width;
      this.Hint.Left = this.Main.enableToggle.Left - 10 - this.Hint.Width;
      int
 
buttonTop = 
height
 - 38 - 18;
      int
 
rowTop = 
buttonTop
 - 34 - 
10
;
      this.Main.blockPanel.SetBounds(
Margin
, 
74
, 
System.Math
.Max(100, 
width
 - 24 - 
24
), 
System.Math
.Max(60, 
rowTop
 - 
74
 - 10));

      int
 
x = 
Margin
;

      foreach (var
 
button in this.FooterButtons)
      {
        button.Location = new Point(
x
, 
rowTop
);
        
x
 += 
button
.Width + 8;
      }

      this.ConfirmButton.Location = new Point(
width
 - 
Margin
 - this.ConfirmButton.Width, 
buttonTop
);
      this.DiscardButton.Location = new Point(this.ConfirmButton.Left - 12 - this.DiscardButton.Width, 
buttonTop
);
      this.Main.LayoutRows();
    }
  }

  private sealed class ButtonClickInvoker
  {
    public Action Callback;

    internal void 
OnButtonClick
(
object
 s, 
System.EventArgs
 e)
    {
      this.Callback.Invoke();
    }
  }

  private sealed class ToggleHandlers
  {
    public MainForm Main;

    public Action<bool> OnChanged;

    public ToggleSwitch Toggle;

    public Control Container;

    public Label Caption;

    internal void 
OnToggleClick
(
object
 s, 
EventArgs
 e)
    {
      if (!this.Main.suppressToggleEvents)
      
this.OnChanged.Invoke(this.Toggle.IsOn);
    }

    internal void 
LayoutCaption
()
    {
      this.Toggle.Left = this.Container.
ClientSize
.
Width
 - 
MainForm
.
Margin
 - this.Toggle.Width;
      this.Caption.Width = 
System
.
Math
.Max(120, this.Toggle.Left - 
MainForm
.
Margin
 - 
MainForm
.
Margin
);
    }
  }

  private sealed class ActionButtonHandler
  {
    public Action Work;

    internal void 
OnInvoke
(
object
 s, 
EventArgs
 e)
    {
      this.Work.Invoke();
    }
  }

  private sealed class LeftMarginLayout
  {
    public Control Item;

    public Control Reference;

    public int RightMargin;

    internal void 
AlignToRight
()
    {
      this.Item.Left = this.Reference.ClientSize.Width - this.RightMargin - this.Item.Width;
    }
  }

  private sealed class RightMarginLayout
  {
    public Control Item;

    public Control Reference;

    public int RightGap;

    internal void 
FitWidth
()
    {
      this.Item.Width = 
System
.
Math
.Max(DefaultSlotValue, this.Reference.ClientSize.Width - this.Item.Left - this.RightGap);
    }
  }

  private sealed class BottomAnchorLayout
  {
    public Control Item;

    public Control Reference;

    public int BottomMargin;

    internal void 
AlignToBottom
()
    {
      this.Item.Top = this.Reference.ClientSize.Height - this.BottomMargin - this.Item.Height;
    }
  }

  private sealed class BottomMarginLayout
  {
    public Control Item;

    public Control Reference;

    public int BottomGap;

    internal void 
FitHeight
()
    {
      this.Item.Height = 
System
.
Math
.Max(DefaultSlotValue, this.Reference.ClientSize.Height - this.Item.Top - this.BottomGap);
    }
  }

  private sealed class BlockBuilder
  {
    public List<MgrBlock> Blocks;

    public MainForm Main;

    internal void 
AddTextBlock
(
string
 kind, 
string
 title, 
int
 buttonIndex = 
0, 
int
 actionIndex = 
0, 
string
 hint = "")
    {
      this.Blocks.Add(new MgrBlock()
      {
        Kind = kind, 
        Title = title, 
        IsInteractive = 
false
, 
        ButtonIndex = buttonIndex, 
        ActionIndex = actionIndex, 
        Hint = hint
      }
      );
    }

    internal void 
AddSettingSlider
(
string
 kind, 
string
 title, 
int
 slot, 
int
 min, 
int
 max, 
int
 buttonIndex = 
0, 
int
 actionIndex = 
0, 
string
 hint = "", 
string
 unit = 
"ms")
    {
      this.Blocks.Add(new MgrBlock()
      {
        Kind = kind, 
        Title = title, 
        Slot = slot, 
        Min = min, 
        Max = max, 
        Unit = unit, 
        Value = this.Main.GetSlotValue(slot), 
        ButtonIndex = buttonIndex, 
        ActionIndex = actionIndex,
         Hint = hint
      }
      );
    }

    internal void 
AddCallbackSlider
(
string
 kind, 
string
 title, 
int
 value, Action<int> apply, 
int
 min, 
int
 max, 
int
 buttonIndex = 
0, 
int
 actionIndex = 
0, 
string
 hint = "", 
string
 unit = 
"ms")
    {
      this.Blocks.Add(new MgrBlock()
      {
        Kind = kind, 
        Title = title, 
        Value = value, 
        Apply = apply, 
        Min = min, 
        Max = max, 
        Unit = unit, 
        ButtonIndex = buttonIndex, 
        ActionIndex = actionIndex, 
        Hint = hint
      }
      );
    }

    internal void 
AddDelayRow
(
int
 min)
    {
      this.AddCallbackSlider(
GSafeObfuscate.Runtime.StringDecryptor.Get
(210), this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(872)), this.Main.Sensitivity, 
this.SetDelay
, 
min
, 
100
, 
0
, 
0
, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(92), 
GSafeObfuscate.Runtime.StringDecryptor.Get
(227));
    }

    internal void 
SetDelay
(
int
 v)
    {
      this.Main.Sensitivity = v;
    }

    internal void 
AddCountRow
()
    {
      this.AddCallbackSlider(
GSafeObfuscate.Runtime.StringDecryptor.Get
(210), this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(245)), this.Main.DelayMs, 
this.SetCount
, 
1
, 
5000
, 
0
, 
0
, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(92), 
GSafeObfuscate.Runtime.StringDecryptor.Get
(227));
    }

    internal void 
SetCount
(
int
 v)
    {
      this.Main.DelayMs = v;
    }

    internal void 
AddTimingRows
()
    {
      this.AddSettingSlider(
GSafeObfuscate.Runtime.StringDecryptor.Get
(208), this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(876)), 
3
, 
0
, 
100
, 
0
, 
1
, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(240), 
GSafeObfuscate.Runtime.StringDecryptor.Get
(227));

      this.AddSettingSlider(
GSafeObfuscate.Runtime.StringDecryptor.Get
(208), this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(880)), 
4
, 
0
, 
100
, 
0
, 
1
, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(1800), 
GSafeObfuscate.Runtime.StringDecryptor.Get
(227));

      this.AddSettingSlider(
GSafeObfuscate.Runtime.StringDecryptor.Get
(208), this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(884)), 
5
, 
0
, 
100
, 
0
, 
0
, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(240), 
GSafeObfuscate.Runtime.StringDecryptor.Get
(227));

      this.AddSettingSlider(
GSafeObfuscate.Runtime.StringDecryptor.Get
(208), this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(888)), 
6
, 
1
, 
DefaultSlotValue
, 
0
, 
0
, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(1800), 
GSafeObfuscate.Runtime.StringDecryptor.Get
(269));

      this.AddCallbackSlider(
GSafeObfuscate.Runtime.StringDecryptor.Get
(210), this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(892)), this.Main.ScrollAmount, 
this.SetMoveSpeed
, 
0
, 
100
, 
0
, 
0
, 
GSafeObfuscate.Runtime.StringDecryptor.Get
(92), 
GSafeObfuscate.Runtime.StringDecryptor.Get
(227));
    }

    internal void 
SetMoveSpeed
(
int
 v)
    {
      this.Main.ScrollAmount = v;
    }

    internal void 
SetHoldTime
(
int
 v)
    {
      this.Main.StepCount = v;
    }

    internal void 
SetReleaseTime
(
int
 v)
    {
      this.Main.StepCount = v;
    }

    internal void 
SetIntervalTime
(
int
 v)
    {
      this.Main.StepCount = v;
    }

    internal void 
SetJitter
(
int
 v)
    {
      this.Main.RepeatLimit = v;
    }
  }

  private sealed class NumericBoxBinder
  {
    public TextBox Input;

    public Action<int> OnValue;

    public int MinValue;

    public int MaxValue;

    public int DefaultValue;

    public bool AllowNegative;

    internal void 
ApplyTypedValue
(
object
 s, 
EventArgs
 e)
    {
      int
 
parsed;

      if (int
.TryParse(this.Input.Text, out 
parsed
))
      
this.OnValue.Invoke(
Math
.Clamp(
parsed
, this.MinValue, this.MaxValue));
    }

    internal void 
CommitTypedValue
(
object
 s, 
EventArgs
 e)
    {
      int
 
value, 
parsed;

      value = int
.TryParse(this.Input.Text, out 
parsed
) ? 
Math
.Clamp(
parsed
, this.MinValue, this.MaxValue) : this.DefaultValue;

      this.OnValue.Invoke(
value
);

      this.Input.Text = 
value
.ToString();
    }

    internal void 
FilterKeyPress
(
object
 s, 
KeyPressEventArgs
 e)
    {
      if (char
.IsControl(
e
.
KeyChar
) || char
.IsDigit(
e
.
KeyChar
))
      
return
;

      if (
this.AllowNegative && e
.
KeyChar
 == 
'-' && this.Input
.
SelectionStart
 == 
0 && 
!this.Input
.
Text
.
Contains
('-'))
      
return
;

      e.Handled = 
true
;
    }
  }

  private sealed class BlockRowBinder
  {
    public MgrBlock Block;

    internal void 
SetBlockValue
(
int
 v)
    {
      this.Block.Value = v;
    }
  }

  private sealed class DropdownContext
  {
    public MainForm Main;

    public Dropdown Picker;

    public Action<int> OnSelected;

    internal void 
OnSelectionChanged
(
object
 s, 
EventArgs
 e)
    {
      if (this.Main.suppressChange || this.Main.isInitializing)
       
return
;

      if (this.Picker.SelectedIndex >= 0)
       
this.OnSelected.Invoke(this.Picker.SelectedIndex);
    }
  }

  private sealed class RowEditHandlers
  {
    public MacroStep Step;

    public BlockRow Row;

    public int Index;

    public MainForm Main;

    internal void 
SetClickButton
(
int
 i)
    {
      this.Step.Duration = i;
      this.Row.ButtonIndex = i;
      this.Row.Invalidate();
    }

    internal void 
SetClickAction
(
int
 i)
    {
      this.Step.Repeats = i;
      this.Row.ActionIndex = i;
      this.Row.Invalidate();
    }

    internal void 
SetClickTime
(
int
 v)
    {
      this.Step.Button = v;
    }

    internal 
bool
 
MatchesStepKey
(
System.
ValueTuple
<string, 
byte
> k)
    {
      return k.Item2 == 
this.Step
.Duration;
    }

    internal void 
SetKey
(
int
 i)
    {
      this.Step.Duration = 
MainForm
.
keyBindings
[i].Item2;
      this.Row.KeyLabel = 
MainForm
.
keyBindings
[i].Item1;
      this.Row.Invalidate();
    }

    internal void 
SetKeyAction
(
int
 i)
    {
      this.Step.Repeats = i;
      this.Row.ActionIndex = i;
      this.Row.Invalidate();
    }

    internal void 
SetKeyTime
(
int
 v)
    {
      this.Step.Button = v;
    }

    internal void 
SetMoveX
(
int
 v)
    {
      this.Step.Duration = v;
    }

    internal void 
SetMoveY
(
int
 v)
    {
      this.Step.Repeats = v;
    }

    internal void 
SetMoveTime
(
int
 v)
    {
      this.Step.Button = v;
    }

    internal void 
SetRepeatCount
(
int
 v)
    {
      this.Step.Duration = v;
    }

    internal void 
SetPauseTime
(
int
 v)
    {
      this.Step.Duration = v;
    }

    internal void 
MoveStepUp
(
object
 s, 
EventArgs
 e)
    {
      if (this.Index > 
0
)
      {
        MacroStep
 
above = this.Main.macroSteps
[this.Index - 
1
];

        
this.Main.macroSteps
[this.Index - 
1
] = 
this.Main.macroSteps
[this.Index];

        
this.Main.macroSteps
[this.Index] = 
above
;

        this.Main.RenderRows(
false
);
      }
    }

    internal void 
MoveStepDown
(
object
 s, 
EventArgs
 e)
    {
      if (this.Index < 
this.Main.macroSteps
.
Count
 - 
1
)
      {
        MacroStep
 
below = this.Main.macroSteps
[this.Index + 
1
];

        
this.Main.macroSteps
[this.Index + 
1
] = 
this.Main.macroSteps
[this.Index];

        
this.Main.macroSteps
[this.Index] = 
below
;

        this.Main.RenderRows(
false
);
      }
    }

    internal void 
RemoveStep
(
object
 s, 
EventArgs
 e)
    {
      MacroStep
 
removed = this.Main.macroSteps[this.Index];

      this.Main.macroSteps.RemoveAt(
this.Index
);

      if (
removed
.
Label
 == 
GSafeObfuscate.Runtime.StringDecryptor.Get
(211))
      {
        int
 
depth = 
1
;

        for (int
 
scan = this.Index; scan < this.Main.macroSteps.Count; scan++)
        {
          if (this.Main.macroSteps[
scan
].Label == 
GSafeObfuscate.Runtime.StringDecryptor.Get
(211))
          {
            
depth
++;
            continue
;
          }
          if (this.Main.macroSteps[
scan
].Label == 
GSafeObfuscate.Runtime.StringDecryptor.Get
(212) && --
depth
 == 
0
)
          {
            this.Main.macroSteps.RemoveAt(
scan
);
            break
;
          }
        }
      }

      this.Main.RenderRows(
false
);
    }
  }

  private sealed class CardPanelHandlers
  {
    public CardPanel Card;

    public Control Container;

    public MainForm Main;

    internal void 
FillContainer
()
    {
      this.Card.SetBounds(0, 0, this.Container.ClientSize.Width, this.Container.ClientSize.Height);
    }

    internal void 
OnZoneClicked
(
int
 i)
    {
      this.Main.HighlightSlot(i);
    }
  }

  private sealed class BlockContext
  {
    public Dropdown Picker;

    public int Slot;

    public Panel Host;

    public CardPanelHandlers Pages;

    internal void 
OnPickerChanged
(
object
 s, 
EventArgs
 e)
    {
      if (this.Pages.Main.suppressBindingEvents || this.Pages.Main.isInitializing || this.Picker.SelectedIndex < 0)
      
return
;

      string
 
name = this.Pages.Main.BuildCategoryNames()[this.Picker.SelectedIndex];

      if (
name == null
)
       
return
;

      this.Pages.Main.SetBinding(this.Slot, 
name
);

      this.Pages.Main.HighlightSlot(this.Slot);
    }

    internal void 
OnPickerOpening
(
object
 s, 
EventArgs
 e)
    {
      this.Pages.Main.HighlightSlot(this.Slot);
    }

    internal void 
ResizePicker
()
    {
      this.Picker.Width = 
Math
.Max(140, this.Host.Width - 
190
 - 14);
    }

    internal void 
OnRowClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Pages.Main.HighlightSlot(this.Slot);
    }

    internal void 
OnHintClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Pages.Main.HighlightSlot(this.Slot);
    }

    internal void 
OnSlotLabelClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Pages.Main.HighlightSlot(this.Slot);
    }
  }

  private sealed class MemoryTrimHandlers
  {
    public Control Container;

    public CardPanel TopCard;

    public CardPanel BottomCard;

    public MainForm Main;

    internal void 
LayoutCards
()
    {
      int
       width = this.Container.ClientSize.Width;
      this.TopCard.SetBounds(0, 0, 
width
, 270);
      this.BottomCard.SetBounds(0, 290, 
width
, 304);
    }

    internal void 
SetHighPriority
(
bool
 v)
    {
      this.Main.settings.IsLoaded = v;

      this.Main.ApplyPriority();

      this.Main.SaveProfile();

      this.Main.RefreshStatus();
    }

    internal void 
SetSound
(
bool
 v)
    {
      this.Main.settings.IsRunning = v;

      if (v)
      MainForm
.
DisablePowerThrottling();

      this.Main.SaveProfile();

      this.Main.RefreshStatus();
    }

    internal void 
SetAlwaysOnTop
(
bool
 v)
    {
      this.Main.settings.IsRecording = v;

      this.Main.TopMost = v;

      this.Main.SaveProfile();

      this.Main.RefreshStatus();
    }

    internal void 
TrimMemory
(
object
 s, 
EventArgs
 e)
    {
      try
      {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        using (var
 
process = System.Diagnostics.
Process
.GetCurrentProcess())
        
MainForm
.NativeTrimWorkingSet(
process
.
Handle
, -
1
, -
1
);
      }
      catch
      {
      }

      this.Main.RefreshStatus();
    }

    internal void 
OnRefreshClick
(
object
 s, 
EventArgs
 e)
    {
      this.Main.RefreshStatus();
    }
  }

  private sealed class MacroEditorHandlers
  {
    public Control Container;

    public CardPanel LeftCard;

    public CardPanel RightCard;

    public MainForm Main;

    public FlatButton LoadButton;

    public FlatButton CopyButton;

    internal void 
LayoutEditor
()
    {
      int
       width = this.Container.ClientSize.Width, 
height
 = this.Container.ClientSize.Height;
      this.LeftCard.SetBounds(0, 0, 
width
 - 
330
 - 
DefaultSlotValue
, 
height
);
      this.RightCard.SetBounds(
width
 - 
330
, 0, 
330
, 
height
);
    }

    internal void 
OnEditorActivated
(
object
 s, 
EventArgs
 e)
    {
      if (!this.Main.suppressListEvents && !this.Main.isInitializing)
      
this.Main.RefreshMacroList();
    }

    internal 
bool
 
ContainsEntry
(
MacroEntry
 m)
    {
      return this.Main.
activeKeys
.Contains(
m
.
Command
);
    }

    internal 
bool
 
IsCurrentEntry
(
MacroEntry
 m)
    {
      return 
m
.
Category
 == 
this
.
Main
.
currentCategory
 && 
m
.
Id
 == this.Main.GetCategoryIndex(this.
Main
.
currentCategory
);
    }

    internal string 
GetEditorTitle
()
    {
      return this.Main.Translate(
GSafeObfuscate.Runtime.StringDecryptor.Get
(1162));
    }

    internal string 
GetEntryLabel
(
MacroEntry
 m)
    {
      return this.Main.GetCategoryLabel(
m
.
Category
);
    }

    internal void 
ToggleEntry
(
MacroEntry
 m)
    {
      this.Main.ToggleMacroEntry(
m
);
    }

    internal void 
ActivateEntry
(
MacroEntry
 m)
    {
      if (!this.Main.activeKeys.Contains(
m
.
Command
))
      {
        this.Main.activeKeys.Add(
m
.
Command
);

        this.Main.SaveState();
      }

      this.Main.SelectEntry(
m
.
Category
, m.Id);

      this.Main.RefreshCreateCategories();

      this.Main.osdOverlay?
.ShowMessage(this.Main
.TranslateFormat(
GSafeObfuscate.Runtime.StringDecryptor.Get
(458), new object[]
      {
        m
.
DisplayText
      }
      ), 
Color
.
White
);
    }

    internal void 
OnEnableClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Main.SetAllMacrosEnabled(
true
);
    }

    internal void 
OnDisableClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Main.SetAllMacrosEnabled(
false
);
    }

    internal void 
OnCategoryPicked
(
object
 s, 
EventArgs
 e)
    {
      if (this.Main.suppressListEvents || this.Main.isInitializing)
       
return
;

      string
 
profile = 
this.Main.createCategoryDropdown.SelectedItem
 as string;

      if (
profile != null
)
      
this.Main.ShowCategoryCount();
    }

    internal void 
OnSaveClicked
(
object
 s, 
EventArgs
 e)
    {
      this.Main.SaveMacros();
    }

    internal void 
OnEditorKeyDown
(
object
 s, 
System.Windows.Forms.KeyEventArgs
 e)
    {
      if (e.KeyCode == 
System.Windows.Forms.Keys.Return
)
      {
        e.SuppressKeyPress = true;

        this.Main.CreateMacro();
      }
    }

    internal void 
OnCreateClicked
(
object
 s, 
System.EventArgs
 e)
    {
      this.Main.CreateMacro();
    }

    internal void 
LayoutButtons
()
    {
      int
       width = (this.RightCard.ClientSize.Width - 48 - 10) / 2;
      this.LoadButton.SetBounds(
Margin
, 
392
, 
width
, 40);
      this.CopyButton.SetBounds(
Margin
 + 
width
 + 10, 
392
, 
width
, 40);
    }

    internal void 
OnLoadClicked
(
object
 s, 
System.EventArgs
 e)
    {
      this.Main.ClipboardImport();
    }

    internal void 
OnCopyClicked
(
object
 s, 
System.EventArgs
 e)
    {
      this.Main.CopyForExternal();
    }
  }

  private sealed partial class CardLayoutHandlers
  {
    public Control Anchor;
 
    public CardPanel TopCard;
 
    public CardPanel BottomCard;
 
    public MainForm Main;
 
    public Dropdown Dropdown2;
 
    internal void 
LayoutCards
()
    {
      int
       width = this.Anchor.ClientSize.Width;
      this.TopCard.SetBounds(0, 0, 
width
, 268);
      this.BottomCard.SetBounds(0, 288, 
width
, 124);
    }
  }
}
