/*
 * Parses cyclic voltammetry packets into potential and current data for each scan and builds one
 * live curve per scan. Begin and vertex potentials are converted to signed raw DAC steps, and the
 * first target vertex and scan direction are chosen from them. When a packet carries no potential
 * reading, the potential is rebuilt from the begin potential, point index and step, reversing at
 * each vertex. PotentialOffset changes and scan init recompute the vertices.
 */
using System;
using System.Diagnostics;
using System.Linq;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen.Comm
{
  public class CVMeasMS : PotScanMeasMS
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _nextVertex;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float _otherVertex;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _pointIndex = 0;

    private CyclicVoltammetry GetCyclicVoltammetry()
    {
      return Method as CyclicVoltammetry;
    }

    public CVMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff) : base(conn, method, muxChannel, measType, measBuff)
    {
    }

    internal CVMeasMS(ClientConnection a, Method b, int c, MeasType d, Buffer e, TaskBarrier f) : base(a, b, c, d, e, f)
    {
    }

    protected override void TechniqueSpecificInit(int channel)
    {
      // Sets the raw step magnitude first, because UpdateVertexPotentials uses half of it as the
      // tolerance for choosing the first vertex.
      _correctedStepPotential = Math.Abs(Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(GetCyclicVoltammetry().StepPotential)));
      UpdateVertexPotentials();
      _pointIndex = 0;
      string a = AddTitleSuffix(string.Format(ResourceStrings.GetString(-932514141), (object)Method.ToShortString(), (object)(_iScan + 1)), channel);
      string b = AddTitleSuffix(string.Format(ResourceStrings.GetString(-932514487), (object)(_iScan + 1)), channel).ToLower().Replace(ResourceStrings.GetString(-932514119), string.Empty);
      GenericTechniqueSpecificInit(b);
      // The curve takes the last entries of PotentialData and CurrentData, so it must follow
      // GenericTechniqueSpecificInit(b).
      Curve c = new Curve(PotentialData.Last(), CurrentData.Last(), a, false);
      // MuxChannel is kept with no mux, LastMuxChannel for sequential mux, otherwise channel.
      c.MuxChannel = Method.MuxMethod == MuxMethod.None ? c.MuxChannel : (Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel);
      AddCurve(c);
      LiveCurves.Add(c);
      InitExtraValueCurves(b, channel);
    }

    private void UpdateVertexPotentials()
    {
      int a, b;
      // Begin uses offset flag 2, vertex 1 flag 0 and vertex 2 flag 1. With a non-NaN offset and
      // the flag set, the potential is offset plus the set value, clamped to the device range.
      float d = (float)MethodScript.ConvertToMethodSCRIPTPrecision(!float.IsNaN(PotentialOffset) && GetCyclicVoltammetry().OCPUseIndexedPar(2) ? Math.Max(Math.Min(PotentialOffset + GetCyclicVoltammetry().BeginPotential, Conn.Capabilities.MaxPotential), Conn.Capabilities.MinPotential) : GetCyclicVoltammetry().BeginPotential);
      float e = (float)MethodScript.ConvertToMethodSCRIPTPrecision(!float.IsNaN(PotentialOffset) && GetCyclicVoltammetry().OCPUseIndexedPar(0) ? Math.Max(Math.Min(PotentialOffset + GetCyclicVoltammetry().Vtx1Potential, Conn.Capabilities.MaxPotential), Conn.Capabilities.MinPotential) : GetCyclicVoltammetry().Vtx1Potential);
      float q = (float)MethodScript.ConvertToMethodSCRIPTPrecision(!float.IsNaN(PotentialOffset) && GetCyclicVoltammetry().OCPUseIndexedPar(1) ? Math.Max(Math.Min(PotentialOffset + GetCyclicVoltammetry().Vtx2Potential, Conn.Capabilities.MaxPotential), Conn.Capabilities.MinPotential) : GetCyclicVoltammetry().Vtx2Potential);
      a = Math.Sign(e) * Conn.Capabilities.DACPotential.ToRawBiPolar(Math.Abs(e));
      float f = q;
      b = Math.Sign(f) * Conn.Capabilities.DACPotential.ToRawBiPolar(Math.Abs(f));
      int i = (int)Math.Floor((decimal)_correctedStepPotential / new decimal(2));
      _correctedBeginPotential = Math.Sign(d) * Conn.Capabilities.DACPotential.ToRawBiPolar(Math.Abs(d));
      // If begin lies within half a step of vertex 1, the scan heads to vertex 2 first. Example:
      // step 10 raw, begin 0, vertex 1 at 3: |0-3| is at most 5, so the target is vertex 2.
      bool c = Math.Abs(_correctedBeginPotential - a) <= i;
      _dir = c ? (_correctedBeginPotential < b ? 1 : -1) : (_correctedBeginPotential < a ? 1 : -1);
      _nextVertex = c ? b : a;
      _otherVertex = c ? a : b;
    }

    internal override float PotentialOffset
    {
      get => base.PotentialOffset;
      set
      {
        base.PotentialOffset = value;
        UpdateVertexPotentials();
      }
    }

    protected override void GetTechniqueSpecificPck(string[] pcks)
    {
      ReadingStatus d = ReadingStatus.Unknown;
      VoltageReading l;
      if (!ClientConnectionMS.ReadPotential3(pcks, out l, ReadingStatus.Unknown))
      {
        int c = _pointIndex;
        _pointIndex = c + 1;
        int g = _correctedBeginPotential + _dir * c * _correctedStepPotential;
        // Reverses when the next point would be farther from the vertex. Example: begin 0, step
        // 10, direction 1, vertex 25: point 3 gives g=30, next 40; 15 > 5, so the scan turns at 30
        // and its next point is 20.
        if ((int)Math.Abs(_nextVertex - (g + _dir * _correctedStepPotential)) > (int)Math.Abs(_nextVertex - g))
        {
          _dir = -_dir;
          _pointIndex = 1;
          _correctedBeginPotential = g;
          float q = _nextVertex;
          _nextVertex = _otherVertex;
          _otherVertex = q;
        }
        // Raw steps are converted back to a potential through the DAC step size.
        l = new VoltageReading(g * Conn.Capabilities.DACPotential.StepSize, ReadingStatus.Unknown, null, TimingStatus.Unknown);
      }
      CurrentReading i;
      ClientConnectionMS.ReadCurrentById(pcks, out i, d, 1);
      PotentialData[0]?.Add(l);
      CurrentData[0]?.Add(i);
      GetExtraValuePcks(pcks);
    }

    protected override void CyclicVoltammetryIterationEnded(ref bool endOfCurveFound, ref bool doneParsing)
    {
      _iScan++;
      if (_iScan < Method.nScans)
      {
        InitScan(_iScan, string.Empty, false);
      }
      // Both flags are always set, whether or not another scan was started.
      endOfCurveFound = true;
      doneParsing = true;
      _currentPotential = Method.BeginPotential;
    }
  }
}
