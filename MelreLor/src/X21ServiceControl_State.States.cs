using System.Collections.Generic;
using System.Windows.Forms;
using MelreLor.Panels;

namespace MelreLor.Panels
{
  /// <summary>
  /// Where a state's value comes from: the unit's own data (I), data from outside the unit (E),
  /// or the state itself (O).
  /// </summary>
  public enum Source { Type_I, Type_E, Type_O }

  /// <summary>The part of the unit that a state or a source belongs to.</summary>
  public enum Codeset { Device, GSM }

  /// <summary>A source outside the unit, reached through a codeset: the test call's.</summary>
  public class ESource
  {
    public ESource(Codeset codeset)
    {
      Codeset = codeset;
    }

    public Codeset Codeset { get; private set; }

    public Source Source
    {
      get { return Source.Type_E; }
    }
  }
}

namespace MelreLor
{
  public partial class X21ServiceControl_State
  {
    /// <summary>
    /// The states of the state lists, each a StateInfo: its name (the unit's name for its value),
    /// code, operand and codeset, where its value comes from (Source; a Type_O state's value is
    /// its own) and whether it is in the state list (Control) or the full state list.
    /// StateInfo(capacity) holds the states of a unit.
    /// </summary>
    public class StateInfo : List<StateInfo>
    {
      public bool Control;
      public Source? Source;
      public string Name;
      public string Code;
      public string Operand;
      public Codeset Codeset;
      string text;

      protected StateInfo()
      {
      }

      public StateInfo(int capacity) : base(capacity)
      {
        foreach (string name in new[] { "SoftwareVersion", "PowerSupplyVoltage", "BackupBatteryCharge", "PartLifeStatus", "ScanCounters", "InterfaceStatus", "Clock" })
          Add(new StateInfo { Control = true, Source = Panels.Source.Type_I, Name = name });
        Add(new StateInfo { Control = true, Source = Panels.Source.Type_O, Name = Device.DataType.GSMModemTest.ToString(), text = "-" });
        foreach (string name in new[] { "Outputs", "Command", "Restarts", "TestCalls", "GpsResets" })
          Add(new StateInfo { Source = Panels.Source.Type_I, Name = name });
      }

      public string Value()
      {
        return text;
      }
    }

    /// <summary>A state of the unit's radio link.</summary>
    public class RadioState : StateInfo
    {
    }

    /// <summary>
    /// Puts the state tabs back on the tab control (the full state only when the unit's states
    /// are its own, DataSource) and loads both lists.
    /// </summary>
    void ConfigurePagesUI()
    {
      if (!TabControlExtraDevices.TabPages.Contains(tabPageState))
        TabControlExtraDevices.TabPages.Insert(0, tabPageState);
      if (device.DataSource == DataSource.External)
        TabControlExtraDevices.TabPages.Remove(tabPageFullState);
      else if (!TabControlExtraDevices.TabPages.Contains(tabPageFullState))
        TabControlExtraDevices.TabPages.Add(tabPageFullState);
      CheckDataActual();
      // The state list is as high as its rows, its panel scrolling it, and its columns fit them.
      listViewState.Height = listViewState.Items.Count == 0 ? 0 : listViewState.Items[listViewState.Items.Count - 1].Bounds.Bottom + 4;
      listViewState.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
    }

    /// <summary>
    /// Sends the unit the device's control data (the module control's command and outputs) and
    /// shows the unit's state after it.
    /// </summary>
    protected void SendControlData()
    {
      controlData = GetControlData(true);
      device.Exchange.Exec(CreateStatusRequest(controlData));
      CheckDataActual();
    }
  }
}
