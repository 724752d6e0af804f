using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace CalnoRen.Windows.Properties
{
  [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
  public sealed class Settings : ApplicationSettingsBase
  {
    private static Settings defaultInstance = (Settings) SettingsBase.Synchronized((SettingsBase) new Settings());
    [SpecialSetting(SpecialSetting.ConnectionString)]
    [DefaultSettingValue("Data Source=dbserver.example;Initial Catalog=SmartAssembly;User ID=sa;Password=YOUR_PASSWORD_HERE")]
    [DebuggerNonUserCode]
    [ApplicationScopedSetting]
    public string SmartAssemblyConnectionString
    {
      [DebuggerNonUserCode] get
      {
        return (string) this["SmartAssemblyConnectionString"];
      }
    }

    public static Settings Default
    {
      get
      {
        return Settings.defaultInstance;
      }
    }

    [UserScopedSetting]
    [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>True|Aux. input|No conversion 0-MAX Vin|0|1|V|Potential|E</string>\r\n  <string>True|Pt1000|Temperature sensor|-275|189.1|°C|Temp|T</string>\r\n  <string>True|LM35|Temperature sensor|0|100|°C|Temp|T</string>\r\n  <string>True|PSDEA -5 to +5V|Differential Electrometer Amplifier -5 to +5V bipolar input|-5|3.333|V|Potential|E</string>\r\n  <string>True|PSDEA -10 to 10V|Differential Electrometer Amplifier -10V to +10V bipolar input|-10|6.667|V|Potential|E</string>\r\n  <string>True|CE Mon (special)|V monitor for CE-RE|1.02|-0.499|V|Potential|E</string>\r\n</ArrayOfString>")]
    [DebuggerNonUserCode]
    public StringCollection AuxInputTypes
    {
      [DebuggerNonUserCode] get
      {
        return (StringCollection) this["AuxInputTypes"];
      }
      [DebuggerNonUserCode] set
      {
        this["AuxInputTypes"] = value;
      }
    }

    [DebuggerNonUserCode]
    [DefaultSettingValue("True|Aux. input|No conversion 0-3V|0|1|V|Potential|E")]
    [UserScopedSetting]
    public string AuxInputTypeSelected
    {
      [DebuggerNonUserCode] get
      {
        return (string) this["AuxInputTypeSelected"];
      }
      [DebuggerNonUserCode] set
      {
        this["AuxInputTypeSelected"] = value;
      }
    }

    [UserScopedSetting]
    [DefaultSettingValue("")]
    [DebuggerNonUserCode]
    public string MuxSettings
    {
      [DebuggerNonUserCode] get
      {
        return (string) this["MuxSettings"];
      }
      [DebuggerNonUserCode] set
      {
        this["MuxSettings"] = value;
      }
    }

    [DefaultSettingValue("0")]
    [UserScopedSetting]
    [DebuggerNonUserCode]
    public int MuxType
    {
      [DebuggerNonUserCode] get
      {
        return (int) this["MuxType"];
      }
      [DebuggerNonUserCode] set
      {
        this["MuxType"] = value;
      }
    }

    [DebuggerNonUserCode]
    [UserScopedSetting]
    public StringCollection PresetFreqsListsCollection
    {
      [DebuggerNonUserCode] get
      {
        return (StringCollection) this["PresetFreqsListsCollection"];
      }
      [DebuggerNonUserCode] set
      {
        this["PresetFreqsListsCollection"] = value;
      }
    }
  }
}
