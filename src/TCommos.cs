using System;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace Orthogonal.TagCommon {
  /// <summary>
  /// Common data.
  /// </summary>
  public class XmlOptionData : IComparable {
    public string category;
    public string name;
    public object value;
    public bool readOnly;
    public bool hidden;
    public object defaultValue = null;
    public string description;

    #region IComparable Members

    /// <summary>
    /// Sorts by category then name, with a null category on either side filed under "zzzzz" so
    /// uncategorized options tend to sort after named categories.
    /// </summary>
    public int CompareTo(object obj) {
      XmlOptionData t = (XmlOptionData)obj;

      int c = string.Compare(category == null ? "zzzzz" : category,
          t.category == null ? "zzzzz" : t.category);
      return c != 0 ? c : string.Compare(this.name, t.name);
    }

    #endregion

  }

  /// <summary>
  /// Wrapper on Resource Manager to control lookup.
  /// </summary>
  public class ResxManager : ResourceManager {
    // Usage:
    //   Declare:  static ResxManager resman = new ResxManager("ProjectName.Resources", typeof(form).Assembly);
    //   Access:   resman.GetIconSmall("command_name.ico")

    public ResxManager(string baseName, System.Reflection.Assembly assembly) : base(baseName, assembly) { }

    /// <summary>
    /// Gets the standard icon.
    /// </summary>
    public Icon GetIcon(string name) {
      // The cast throws if the resource exists but is not an Icon.
      return (Icon)this.GetObject(name);
    }

    /// <summary>
    /// Gets the small icon, which is 16x16.
    /// </summary>
    public Icon GetIconSmall(string name) {
      return InnerGetIcon(name, 16);
    }

    /// <summary>
    /// Gets the medium icon, which is 32x32.
    /// </summary>
    public Icon GetIconMedium(string name) {
      return InnerGetIcon(name, 32);
    }

    /// <summary>
    /// Gets the large icon, which is 48x48.
    /// </summary>
    public Icon GetIconLarge(string name) {
      return InnerGetIcon(name, 48);
    }

    /// <summary>
    /// Gets the standard bitmap
    /// </summary>
    public Bitmap GetBitmap(string name) {
      return (Bitmap)this.GetObject(name);
    }

    /// <summary>
    /// Gets the literal resource string.
    /// </summary>
    public override string GetString(string name) {
      return base.GetString(name);
    }

    /// <summary>
    /// Prefixes the text with its own key, e.g. key "Open" with text "File" gives "Open File".
    /// </summary>
    public string GetKeyString(string name) {
      // Format is:  Key Text...
      string s = base.GetString(name);
      if (s == null) return null;
      return string.Format("{0} {1}", name, s);
    }

    /// <summary>
    /// Without args the stored text comes back untouched, so literal braces in it are never parsed
    /// as format items.
    /// </summary>
    public string GetString(string name, params object[] args) {
      string s = base.GetString(name);
      if (s == null) return null;

      // if the format has  {0} {1} stuff, then wants args
      if (args != null && args.Length > 0) s = Utils.StringForm(s, args);

      return s;
    }

    private Icon InnerGetIcon(string name, int size) {
      Icon icon = this.GetIcon(name);
      if (icon == null) return null;
      // Builds a new Icon at the requested square size, picking the closest image the source icon
      // holds; a missing resource gives null rather than an exception.
      return new Icon(icon, size, size);
    }
  }

  /// <summary>
  /// Simple class for moving log lines around.
  /// </summary>
  public class LogLineItem {
    string sender;
    DateTime time = DateTime.MinValue;
    LogLevel level;
    string line;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sender">This may be null or a string or an object.</param>
    /// <param name="line">This should be a single line only.</param>
    public LogLineItem(object sender, DateTime time, LogLevel level, string line) {
      // A non-string sender is logged by its type name, so every instance of one class shows the
      // same sender.
      this.sender = (sender == null) ? "-" : (sender is string) ? (string)sender : sender.GetType().Name;
      this.time = time;
      this.level = level;
      this.line = Utils.EscapeString(line);
    }

    public override string ToString() {
      // Only the first letter of the level name is written, so levels sharing a first letter look
      // the same in the log text.
      return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
          time.ToString("yyMMdd HHmmss.ff"),
          level.ToString().Substring(0, 1),
          sender,
          line);
    }

    public string Sender {
      get { return sender; }
    }
    public DateTime Time {
      get { return time; }
    }
    public LogLevel Level {
      get { return level; }
    }
    public string Line {
      get { return line; }
    }

  }
}
