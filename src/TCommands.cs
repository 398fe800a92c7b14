/*
 * Defines the event data used for command routing and for log output, plus a designer extender
 * that attaches command names and resource keys to tool strip items. The CommandProvider keeps one
 * record per item in a dictionary, filled in through its Set accessors. The first non-empty Set on
 * an item also hooks its Click event, so later clicks are raised as the provider's Command event
 * carrying that item's command name. The same map is then walked by name to enable, check,
 * relabel, re-icon or resize every item that shares a command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Resources;

namespace Orthogonal.TagCommon {
  #region EventArgs

  [Serializable]
  public class CommandEventArgs : EventArgs {
    /// <summary>
    /// Null when built with the parameterless constructor, until CommandName is set.
    /// </summary>
    string commandName;

    public CommandEventArgs() { }
    public CommandEventArgs(string commandName) {
      this.commandName = commandName;
    }

    public string CommandName {
      get { return commandName; }
      set { commandName = value; }
    }
  }

  /// <summary>
  /// This controls the inspector: shor-name in leiu of full name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class ShortNameAttribute : Attribute {
    string shortName;

    public ShortNameAttribute(string shortName) {
      this.shortName = shortName;
    }

    public string ShortName {
      get { return shortName; }
    }
  }

  [Serializable]
  public class LogSinkEventArgs : EventArgs {
    /// <summary>
    /// The MinValue default is always replaced by the constructor chain, since every constructor
    /// runs the one below.
    /// </summary>
    DateTime time = DateTime.MinValue;
    string message;
    Exception ex;
    LogLevel level;
    static List<LogLineItem> items;

    public LogSinkEventArgs() {
      this.time = DateTime.UtcNow;
    }
    public LogSinkEventArgs(string message) : this() {
      this.message = message;
    }
    public LogSinkEventArgs(string message, Exception ex, LogLevel level) : this(message) {
      this.ex = ex;
      this.level = level;
    }

    public override string ToString() {
      // Renders the time to hundredths of a second and only the first letter of the level name, so
      // an Error entry shows as "E".
      return string.Format("LogSinkEventArgs[{0},{1},{2},{3}]",
          time.ToString("yyMMdd HHmmss.ff"),
          level.ToString().Substring(0, 1),
          message == null ? "(null)" : message,
          ex == null ? string.Empty : string.Format("{0}: {1}", ex.GetType().Name, ex.Message)
      );
    }

    /// <summary>
    /// Takes the data and spits out an array of LogLineItems, ready for the list control.
    /// </summary>
    public static LogLineItem[] ExpandToLines(object sender, LogSinkEventArgs e) {
      if (items == null) items = new List<LogLineItem>();
      // The list is static and shared by every call; it is emptied here and copied out by ToArray,
      // so each returned array holds only this call's lines.
      items.Clear();

      if (e.message != null) {
        // Splitting on '\r' and '\n' as separate characters turns "a\r\nb" into "a", "", "b"; the
        // empty piece is skipped below, leaving two lines.
        string[] lines = e.message.Split("\r\n".ToCharArray());
        foreach (string s in lines) {
          if (s.Length == 0) continue;
          items.Add(new LogLineItem(sender, e.Time, e.Level, s));
        }
      }
      // Exception lines are added after the message lines with the same sender, time and level,
      // and unlike the message lines they are not filtered for empty text.
      if (e.ex != null) {
        string[] lines = Utils.UnstringException(e.ex);
        foreach (string s in lines) {
          items.Add(new LogLineItem(sender, e.Time, e.Level, s));
        }
      }
      return items.ToArray();
    }

    public DateTime Time {
      get { return time; }
    }
    public string Message {
      get { return message; }
      set { message = value; }
    }
    public Exception Ex {
      get { return ex; }
      set { ex = value; }
    }
    public LogLevel Level {
      get { return level; }
      set { level = value; }
    }

  }
  #endregion

  /// <summary>
  /// Helper control to attach commands to controls. I got the idea by looking at mapping controls,
  /// so there's some property grid stuff in here, too.
  /// </summary>
  [ProvideProperty("CommandName", typeof(ToolStripItem))]
  [ProvideProperty("MenuIconKey", typeof(ToolStripMenuItem))]
  [ProvideProperty("ButtonIconKey", typeof(ToolStripButton))]
  [ProvideProperty("ButtonTipKey", typeof(ToolStripButton))]
  [ProvideProperty("TextKey", typeof(ToolStripItem))]
  [ToolboxItemFilter("System.Windows.Forms")]
  public sealed class CommandProvider : Component, IExtenderProvider
  {
    private event CommandEventHandler commandHandler;
    /// <summary>
    /// The add and remove accessors are synchronized so that subscribing and unsubscribing from
    /// other threads does not interleave on the delegate field.
    /// </summary>
    public event CommandEventHandler Command
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      add { commandHandler += value; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      remove { commandHandler -= value; }
    }

    /// <summary>
    /// Per-item settings for one extended tool strip item; each key field stays null until its
    /// setter receives a non-empty value.
    /// </summary>
    class CtlInfo {
      public bool eventsWired;
      public string commandName;
      public string textKey;
      public string menuIconKey;
      public string buttonIconKey;
      public string buttonTipKey;
    }
    /// <summary>
    /// Keyed by the tool strip item itself; an entry exists only after a non-empty value has been
    /// set for that item.
    /// </summary>
    Dictionary<object, CtlInfo> map;
    
    public CommandProvider() {
      map = new Dictionary<object,CtlInfo>();
    }

    public bool CanExtend(object extendee) {
      // Limits the provided properties to tool strip items, which also lets FindOrMakeInfo cast
      // every key to ToolStripItem.
      return extendee is ToolStripItem;
    }

    #region Property accessors

    public string GetCommandName(object ctl) {
      // Items that never received a non-empty value report null instead of getting an entry.
      if (!map.ContainsKey(ctl)) return null;
      return map[ctl].commandName;
    }
    public void SetCommandName(object ctl, string commandName) {
      // A null or empty name is ignored, so it neither creates an entry nor clears an earlier
      // name.
      if (string.IsNullOrEmpty(commandName)) return;
      CtlInfo info = FindOrMakeInfo(ctl);
      info.commandName = commandName;
    }

    public string GetTextKey(object ctl) {
      if (!map.ContainsKey(ctl)) return null;
      return map[ctl].textKey;
    }
    public void SetTextKey(object ctl, string textKey) {
      if (string.IsNullOrEmpty(textKey)) return;
      CtlInfo info = FindOrMakeInfo(ctl);
      info.textKey = textKey;
    }

    public string GetMenuIconKey(object ctl) {
      if (!map.ContainsKey(ctl)) return null;
      return map[ctl].menuIconKey;
    }
    public void SetMenuIconKey(object ctl, string menuIconKey) {
      if (string.IsNullOrEmpty(menuIconKey)) return;
      CtlInfo info = FindOrMakeInfo(ctl);
      info.menuIconKey = menuIconKey;
    }

    public string GetButtonIconKey(object ctl) {
      if (!map.ContainsKey(ctl)) return null;
      return map[ctl].buttonIconKey;
    }
    public void SetButtonIconKey(object ctl, string buttonIconKey) {
      if (string.IsNullOrEmpty(buttonIconKey)) return;
      CtlInfo info = FindOrMakeInfo(ctl);
      info.buttonIconKey = buttonIconKey;
    }

    public string GetButtonTipKey(object ctl) {
      if (!map.ContainsKey(ctl)) return null;
      return map[ctl].buttonTipKey;
    }
    public void SetButtonTipKey(object ctl, string buttonTipKey) {
      if (string.IsNullOrEmpty(buttonTipKey)) return;
      CtlInfo info = FindOrMakeInfo(ctl);
      info.buttonTipKey = buttonTipKey;
    }

    #endregion

    /// <summary>
    /// Routes clicks to the client.
    /// </summary>
    private void CommandProvider_Click(object sender, EventArgs e) {
      // The handler is attached only in FindOrMakeInfo after the item is added to the map, so the
      // lookup finds every clicked sender.
      CtlInfo info = map[sender];
      // With no subscribers the click is dropped.
      if (commandHandler != null) {
        commandHandler(sender, new CommandEventArgs(info.commandName));
      }
    }

    /// <summary>
    /// Either finds or makes a CtlInfo for the control. Note that any get returns
    /// will be this same instance, so updating it will affect them.
    /// </summary>
    private CtlInfo FindOrMakeInfo(object ctl) {
      CtlInfo info = null;
      // Creation and Click wiring happen together here, so each item gets its handler exactly once
      // however many of its properties are set.
      if (map.ContainsKey(ctl)) {
        info = map[ctl];
      } else {
        info = new CtlInfo();
        map.Add(ctl, info);
        ((ToolStripItem)ctl).Click += CommandProvider_Click;
        info.eventsWired = true;
      }
      return info;
    }

    #region Misc

    /// <summary>
    /// Controls the button/menu enabled.
    /// </summary>
    public void SetEnabled(string commandName, bool enabled) {
      // Several items may share one command name, such as a menu entry and a toolbar button; every
      // match is updated, but only menu items and SizableToolButton instances are changed.
      foreach (KeyValuePair<object, CtlInfo> kvp in map) {
        if (kvp.Value.commandName == commandName) {
          if (kvp.Key is ToolStripMenuItem) ((ToolStripMenuItem)kvp.Key).Enabled = enabled;
          if (kvp.Key is SizableToolButton) ((SizableToolButton)kvp.Key).Enabled = enabled;
        }
      }
    }

    /// <summary>
    /// Like SetEnabled, this visits every item with the given command name.
    /// </summary>
    public void SetChecked(string commandName, bool checkOn) {
      foreach (KeyValuePair<object, CtlInfo> kvp in map) {
        if (kvp.Value.commandName == commandName) {
          // only the menu has "checked"
          if (kvp.Key is ToolStripMenuItem) ((ToolStripMenuItem)kvp.Key).Checked = checkOn;
        }
      }
    }

    /// <summary>
    /// Re-reads every stored key from the given resources, so it can be called again after the
    /// culture changes; keys missing from the resources leave the current text or image unchanged.
    /// </summary>
    public void ApplyResources(ResourceManager resman) {
      foreach (KeyValuePair<object, CtlInfo> kvp in map) {
        object key = kvp.Key;
        CtlInfo info = kvp.Value;

        // Menu items take their text from the text key and their image from the menu icon key.
        if (key is ToolStripMenuItem) {
          if (!string.IsNullOrEmpty(info.textKey)) {
            string s = resman.GetString(info.textKey);
            // possibly not there...
            if (s != null) ((ToolStripMenuItem)key).Text = s;
          }
          if (!string.IsNullOrEmpty(info.menuIconKey)) {
            // GetObject returns null for a missing key, which skips the image; the icon is scaled
            // to 16 by 16 and converted to a bitmap before the scaled copy is disposed.
            Icon icon = (Icon)resman.GetObject(info.menuIconKey);
            if (icon != null)
              using (Icon small = new Icon(icon, 16, 16))
                ((ToolStripMenuItem)key).Image = small.ToBitmap();
          }
        }

        // SizableToolButton items take their tooltip and icon from the button keys; the text key
        // is not applied to them here.
        if (key is SizableToolButton) {
          if (!string.IsNullOrEmpty(info.buttonTipKey)) {
            string s = resman.GetString(info.buttonTipKey);
            if (s != null) ((SizableToolButton)key).ToolTipText = s;
          }
          if (!string.IsNullOrEmpty(info.buttonIconKey)) {
            Icon icon = (Icon)resman.GetObject(info.buttonIconKey);
            if (icon != null) ((SizableToolButton)key).Icon = icon;
          }
        }
      }
    }

    /// <summary>
    /// Only SizableToolButton entries in the map are resized; other items are skipped.
    /// </summary>
    public void SetButtonSize(ToolButtonSize buttonSize) {
      foreach (KeyValuePair<object, CtlInfo> kvp in map) {
        object key = kvp.Key;
        if (key is SizableToolButton) ((SizableToolButton)key).ButtonSize = buttonSize;
      }
    }
    #endregion

  }
}
