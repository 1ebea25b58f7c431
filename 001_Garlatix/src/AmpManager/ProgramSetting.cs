/*
 * Keeps the main window's position, size and maximized flag in one static SettingData instance.
 * That instance is read from an XML file under the user's APPDATA folder the first time the class
 * is touched, and Save writes it back. The static properties read and write the instance directly,
 * so a caller sets them while the app runs and then calls Save to persist them. Any failure while
 * loading falls back to default values.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace Garlatix.AmpManager
{
  /// <summary>
  /// プログラム設定クラス
  /// </summary>
  public class ProgramSetting
  {
    /// <summary>
    /// File name only; the static constructor and Save both join it to the application folder under
    /// APPDATA to form the full path.
    /// </summary>
    public static string SettingFile= "settings.xml";

    /// <summary>
    /// Root of the XML document; XmlSerializer uses the public parameterless constructor, while the
    /// bool constructor builds defaults in code.
    /// </summary>
    [XmlRoot("settings")]
    public class SettingData
    {
      /// <summary>配置・サイズ系</summary>
      [XmlElement("window")]
      public WindowSettingData WindowSettings { get; set; }

      public SettingData()
      { 
      }

      /// <summary>
      /// With true, creates the window element with default values; with false, WindowSettings
      /// stays null.
      /// </summary>
      public SettingData(bool needDefault)
      {
        if (needDefault)
        { 
          WindowSettings= new WindowSettingData(true);
        }
      }

      public class WindowSettingData
      {
        /// <summary>X座標</summary>
        [XmlElement("x")]
        public double X { get; set; }

        /// <summary>Y座標</summary>
        [XmlElement("y")]
        public double Y { get; set; }

        /// <summary>画面高</summary>
        [XmlElement("height")]
        public double Height { get; set; }

        /// <summary>画面幅</summary>
        [XmlElement("width")]
        public double Width { get; set; }

        /// <summary>最大化フラグ</summary>
        [XmlElement("maximize")]
        public bool IsMaximize { get; set; }

        public WindowSettingData()
        { 
        }

        /// <summary>
        /// With true, places the window at 0,0 with zero height and width and not maximized.
        /// </summary>
        public WindowSettingData(bool needDefault)
        { 
          if (needDefault)
          { 
            X= 0;
            Y= 0;
            Height= 0;
            Width= 0;
            IsMaximize= false;
          }
        }
      }
    }

    #region 永続化設定

    /// <summary>
    /// Loaded once by the static constructor and shared by every property below and by Save.
    /// </summary>
    private static SettingData _instance;

    public static double MainWindowHeight
    {
      get { return _instance.WindowSettings.Height; }
      set { _instance.WindowSettings.Height= value; }
    }
    public static double MainWindowWidth
    {
      get { return _instance.WindowSettings.Width; }
      set { _instance.WindowSettings.Width= value; }
    }
    public static double MainWindowLeft
    {
      get { return _instance.WindowSettings.X; }
      set { _instance.WindowSettings.X= value; }
    }
    public static double MainWindowTop
    {
      get { return _instance.WindowSettings.Y; }
      set { _instance.WindowSettings.Y= value; }
    }
    public static bool IsMainWindowMaximize
    {
      get { return _instance.WindowSettings.IsMaximize; }
      set { _instance.WindowSettings.IsMaximize= value; }
    }
    #endregion

    /// <summary>
    /// Runs once before the first use of any static member, so the settings are loaded before any
    /// property reads them.
    /// </summary>
    static ProgramSetting()
    {
      var path= string.Format(
        @"{0}\{1}\{2}",
        Environment.GetEnvironmentVariable("APPDATA"), @"garlatix\AMC Manager Plus Utility", SettingFile);
      // A missing file, an unreadable stream or XML that does not match SettingData all land in
      // the catch, which logs the message and starts from defaults instead of failing.
      try
      {
        var xml= new XmlSerializer(typeof(SettingData));
        using (var stream= new StreamReader(path))
        { 
          _instance= xml.Deserialize(stream) as SettingData;
        }
      }
      catch (Exception ex)
      { 
        DebugLog.Output("LoadSettings false {0}.", ex.Message);
        _instance= new SettingData(true);
      }
    }

    private ProgramSetting()
    {}

    /// <summary>
    /// Returns true when the file was written and false after logging the error; the folder is
    /// created first because StreamWriter does not create missing directories.
    /// </summary>
    public static bool Save()
    {
      var dir= string.Format(
        @"{0}\{1}",
        Environment.GetEnvironmentVariable("APPDATA"), @"garlatix\AMC Manager Plus Utility");
      if (!Directory.Exists(dir))
      {
        Directory.CreateDirectory(dir);
      }

      var path= string.Format(
        @"{0}\{1}\{2}",
        Environment.GetEnvironmentVariable("APPDATA"), @"garlatix\AMC Manager Plus Utility", SettingFile);
      try
      { 
        var xml= new XmlSerializer(typeof(SettingData));
        using (var stream= new StreamWriter(path))
        { 
          xml.Serialize(stream, _instance);
        }
      }
      catch (Exception ex)
      { 
        DebugLog.Output("Save Setting false {0}.", ex.Message);
        return false;
      }
      return true;
    }
  }
}
