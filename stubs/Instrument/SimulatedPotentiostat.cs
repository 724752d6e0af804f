// Stands in for the potentiostat hardware (a MethodSCRIPT instrument): a plain simulation whose
// cell is a resistor. Every reply is computed from the commands received; it holds no licence key,
// so the licence exchange is refused as on an unlicensed instrument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace Instrument
{
    public class SimulatedPotentiostat
    {
        private readonly object _lock = new object();
        private readonly StringBuilder _in = new StringBuilder();
        private readonly StringBuilder _out = new StringBuilder();
        private Thread _runner;
        private volatile bool _abort;

        /// <summary>Resistance of the dummy cell in ohm.</summary>
        public double Resistance { get; set; } = 10_000;
        /// <summary>Version string sent for 't': six characters naming the instrument, then the version digits.</summary>
        public string Version { get; set; } = "espico1601";
        /// <summary>Technique ids (bits of the "L0" reply) the firmware offers.</summary>
        public HashSet<int> SupportedTechniques { get; } = new HashSet<int> { 0, 1, 2, 3, 5, 7, 8, 10, 12, 14, 15, 19 };
        /// <summary>Time one simulated interval takes in ms (0: as fast as possible).</summary>
        public int MillisecondsPerInterval { get; set; } = 0;

        public bool CellOn { get; private set; }
        public double Potential { get; private set; }
        public double Current => CellOn ? Potential / Resistance : 0.0;
        public bool Running => _runner != null && _runner.IsAlive;

        /// <summary>Bytes from the host.</summary>
        public void Write(string s)
        {
            lock (_lock)
            {
                _in.Append(s);
                Process();
            }
        }

        /// <summary>Bytes for the host (empty when nothing waits).</summary>
        public string Read()
        {
            lock (_lock)
            {
                string s = _out.ToString();
                _out.Clear();
                return s;
            }
        }

        private void Send(string s)
        {
            lock (_lock) _out.Append(s);
        }

        private List<string> _script;

        private void Process()
        {
            int nl;
            while (true)
            {
                // The host sends "L0" (list techniques) without a line end: it is whole at its
                // second character.
                if (_script == null && _in.Length >= 2 && _in[0] == 'L' && _in[1] == '0' && (_in.Length == 2 || _in[2] != '\n'))
                {
                    _in.Remove(0, 2);
                    Command("L0");
                    continue;
                }
                if ((nl = IndexOf(_in, '\n')) < 0) break;
                string line = _in.ToString(0, nl).TrimEnd('\r');
                _in.Remove(0, nl + 1);
                if (_script != null)
                {
                    if (line.Length == 0) { var s = _script; _script = null; StartScript(s); }
                    else _script.Add(line);
                    continue;
                }
                Command(line);
            }
        }

        private static int IndexOf(StringBuilder sb, char c)
        {
            for (int i = 0; i < sb.Length; i++) if (sb[i] == c) return i;
            return -1;
        }

        private void Command(string line)
        {
            if (line.Length == 0) return;
            if (Running)
            {
                if (line == "Z") _abort = true;
                else Send("!0004\n"); // busy
                return;
            }
            if (line.Length >= 3 && (line[0] == 'r' || line[0] == 'w') && IsHex(line.Substring(1, 2)))
            {
                Register(line);
                return;
            }
            switch (line[0])
            {
                case 't':
                    Send("t" + Version + "\n" + DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\n\n\n\n*\n");
                    break;
                case 'L':
                    ulong t0 = 0, t1 = 0;
                    foreach (int id in SupportedTechniques)
                    {
                        if (id < 64) t0 |= 1UL << id; else if (id < 128) t1 |= 1UL << (id - 64);
                    }
                    Send("C" + t1.ToString("X16") + t0.ToString("X16") + "\n");
                    break;
                case 'p':
                    // No licence key is held: the challenge cannot be answered.
                    Send("!0033\n");
                    break;
                case 'e':
                    _script = new List<string>();
                    break;
                case 'U':
                    // "U2700" + eight hex digits: the data rate, which this link ignores.
                    Send(IsHex(line.Substring(1)) ? "S\n" : "!0001\n");
                    break;
                case 'Z':
                    // Nothing runs: the abort is acknowledged.
                    Send("Z\n");
                    break;
                default:
                    Send("!0001\n"); // unknown command
                    break;
            }
        }

        private static bool IsHex(string s) => s.All(Uri.IsHexDigit);

        /// <summary>Register contents by number (hex bytes); 6 serial: type 0 (pico), year, batch, number.</summary>
        private readonly Dictionary<int, string> _registers = new Dictionary<int, string>
        {
            { 6, "001A000100000001" },
            { 0x11, "0000000000000000" }, // digital line modes: none
        };

        /// <summary>"rNN" reads register NN ("G" + hex bytes), "wNN" + hex writes it (empty line).</summary>
        private void Register(string line)
        {
            int reg = Convert.ToInt32(line.Substring(1, 2), 16);
            if (line[0] == 'r')
            {
                Send(_registers.TryGetValue(reg, out var value) ? "G" + value + "\n" : "?01\n");
            }
            else
            {
                string data = line.Substring(3);
                if (!IsHex(data) || data.Length % 2 != 0) { Send("?02\n"); return; }
                _registers[reg] = data;
                Send("\n");
            }
        }

        private readonly Dictionary<string, double> _vars = new Dictionary<string, double>();

        private void StartScript(List<string> lines)
        {
            Send("e\n");
            _abort = false;
            _runner = new Thread(() => RunScript(lines)) { IsBackground = true };
            _runner.Start();
        }

        private void RunScript(List<string> lines)
        {
            _vars.Clear();
            try
            {
                int i = 0;
                Execute(lines, ref i, false);
            }
            catch (ScriptError e)
            {
                // An error ends the script: its line is the last one sent.
                Send("!" + e.Code + "\n");
                return;
            }
            Send("\n");
        }

        private class ScriptError : Exception
        {
            public readonly string Code;
            public ScriptError(string code) { Code = code; }
        }

        /// <summary>Runs lines from i up to the matching endloop (or the end); skip only walks them.</summary>
        private void Execute(List<string> lines, ref int i, bool inLoop)
        {
            var pck = new List<string>();
            bool open = false;
            while (i < lines.Count)
            {
                string line = lines[i].Trim();
                i++;
                if (line.Length == 0) continue;
                var w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (w[0])
                {
                    case "endloop":
                        if (inLoop) return;
                        throw new ScriptError("0002");
                    case "on_finished:":
                        break;
                    case "var":
                    case "array":
                    case "set_range":
                    case "set_range_minmax":
                    case "set_autoranging":
                    case "set_pgstat_mode":
                    case "set_pgstat_chan":
                    case "set_max_bandwidth":
                    case "set_acquisition_frac_autoadjust":
                    case "set_ir_comp":
                    case "set_gpio_cfg":
                    case "set_gpio":
                        break;
                    case "store_var":
                        _vars[w[1]] = Value(w[2]);
                        if (w.Length > 3) _types[w[1]] = w[3];
                        break;
                    case "add_var":
                        _vars[w[1]] = Get(w[1]) + Value(w[2]);
                        break;
                    case "set_e":
                        Potential = Value(w[1]);
                        break;
                    case "cell_on":
                        CellOn = true;
                        break;
                    case "cell_off":
                        CellOn = false;
                        break;
                    case "wait":
                        Sleep(Value(w[1]));
                        break;
                    case "meas":
                        // "meas [-option] var type"
                        int a = w[1].StartsWith("-") ? 2 : 1;
                        _types[w[a]] = w[a + 1];
                        _vars[w[a]] = Measure(w[a + 1]);
                        break;
                    case "send_string":
                        Send("T" + line.Substring(line.IndexOf(' ') + 1).Trim('"') + "\n");
                        break;
                    case "meas_loop_lsv":
                        Loop(lines, ref i, 1, w, lsv: true);
                        break;
                    case "meas_loop_ca":
                        Loop(lines, ref i, 7, w, lsv: false);
                        break;
                    case "pck_start": pck.Clear(); open = true; break;
                    case "pck_add":
                        if (!open) throw new ScriptError("0003");
                        pck.Add(Package(w[1]));
                        break;
                    case "pck_end":
                        if (!open) throw new ScriptError("0003");
                        Send("P" + string.Join(";", pck) + ";\n");
                        open = false;
                        break;
                    default:
                        throw new ScriptError("0001"); // unknown command
                }
                if (_abort) return;
            }
            if (inLoop) throw new ScriptError("0002");
        }

        /// <summary>
        /// meas_loop_lsv pot cur begin end step scanrate / meas_loop_ca pot cur e interval duration:
        /// runs the body once per point with the measured values stored, then ends with "*".
        /// </summary>
        private void Loop(List<string> lines, ref int i, int code, string[] w, bool lsv)
        {
            if (w.Length < (lsv ? 7 : 6)) throw new ScriptError("0005");
            string pot = w[1], cur = w[2];
            _types[pot] = "da"; // potential WE vs RE
            _types[cur] = "ca"; // current
            int bodyStart = i;
            var points = new List<(double e, double t)>();
            double interval;
            if (lsv)
            {
                double begin = Value(w[3]), end = Value(w[4]), step = Math.Abs(Value(w[5])), rate = Value(w[6]);
                if (step <= 0 || rate <= 0) throw new ScriptError("0005");
                interval = step / rate;
                int n = (int)Math.Floor(Math.Abs(end - begin) / step + 1e-9) + 1;
                double dir = end >= begin ? 1 : -1;
                for (int k = 0; k < n; k++) points.Add((begin + dir * k * step, k * interval));
            }
            else
            {
                double e = Value(w[3]);
                interval = Value(w[4]);
                double duration = Value(w[5]);
                if (interval <= 0) throw new ScriptError("0005");
                int n = (int)Math.Floor(duration / interval + 1e-9);
                for (int k = 1; k <= n; k++) points.Add((e, k * interval));
            }
            // A measurement loop drives the cell.
            CellOn = true;
            Send("M" + code.ToString("X4") + "\n");
            bool abortSeen = false;
            int after = bodyStart;
            foreach (var (e, t) in points)
            {
                Potential = e;
                _vars[pot] = e;
                _vars[cur] = Current;
                int j = bodyStart;
                RunBody(lines, ref j, t);
                after = j;
                Sleep(interval);
                if (_abort) { abortSeen = true; break; }
            }
            if (points.Count == 0) { int j = bodyStart; SkipBody(lines, ref j); after = j; }
            else if (_abort) { int j = bodyStart; SkipBody(lines, ref j); after = j; }
            i = after;
            if (abortSeen) Send("Z\n");
            Send("*\n");
        }

        private void RunBody(List<string> lines, ref int i, double t)
        {
            var pck = new List<string>();
            bool open = false;
            while (i < lines.Count)
            {
                string line = lines[i].Trim();
                i++;
                var w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                switch (w[0])
                {
                    case "endloop": return;
                    case "pck_start": pck.Clear(); open = true; break;
                    case "pck_add":
                        if (!open) throw new ScriptError("0003");
                        pck.Add(Package(w[1]));
                        break;
                    case "pck_end":
                        if (!open) throw new ScriptError("0003");
                        Send("P" + string.Join(";", pck) + ";\n");
                        open = false;
                        break;
                    case "store_var": _vars[w[1]] = Value(w[2]); break;
                    case "add_var": _vars[w[1]] = Get(w[1]) + Value(w[2]); break;
                    case "var":
                    case "set_range":
                    case "set_autoranging":
                        break;
                    default: throw new ScriptError("0001");
                }
            }
            throw new ScriptError("0002");
        }

        private static void SkipBody(List<string> lines, ref int i)
        {
            while (i < lines.Count)
            {
                string l = lines[i].Trim();
                i++;
                if (l == "endloop") return;
            }
        }

        /// <summary>
        /// A value package: two type characters, 7 hex digits offset by 2^27 and a prefix letter.
        /// The host reads raw * 10^(e - 3) with e the prefix's SI exponent, in V for potentials
        /// and, with three more decades, in µA for currents; the finest prefix that fits is used.
        /// </summary>
        private string Package(string var)
        {
            string type = _types.TryGetValue(var, out var t) ? t : "aa";
            double v = Get(var);
            bool current = type.StartsWith("c");
            // SI exponent as the host reads it (3 below the usual one).
            // 'n' is left out: a package ending in 'n' reads as "no value".
            var prefixes = new[] { ('a', -18), ('p', -15), ('u', -9), ('m', -6), ('d', 0) };
            foreach (var (letter, exp) in prefixes)
            {
                double raw = v / Math.Pow(10, exp + (current ? 6 : 0)) * (current ? 1e6 : 1);
                if (Math.Abs(raw) < (1 << 27) - 1)
                    return type + ((long)Math.Round(raw) + (1L << 27)).ToString("X7") + letter;
            }
            return type + "0000000n";
        }

        private readonly Dictionary<string, string> _types = new Dictionary<string, string>();

        private double Measure(string type)
        {
            return type.StartsWith("c") ? Current : Potential;
        }

        private double Get(string name) => _vars.TryGetValue(name, out var v) ? v : throw new ScriptError("0006");

        /// <summary>A script number: an integer with an optional prefix letter ("500m", "-1", "20u"), or a variable.</summary>
        private double Value(string s)
        {
            if (_vars.TryGetValue(s, out var v)) return v;
            const string letters = "EPTGMKmunepa";
            int[] exps = { 18, 15, 12, 9, 6, 3, -3, -6, -9, -12, -15, -18 };
            int exp = 0;
            int idx = s.Length > 1 ? letters.IndexOf(s[s.Length - 1]) : -1;
            if (idx >= 0)
            {
                exp = exps[idx];
                s = s.Substring(0, s.Length - 1);
            }
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                throw new ScriptError("0005");
            return d * Math.Pow(10, exp);
        }

        private void Sleep(double seconds)
        {
            if (MillisecondsPerInterval > 0)
                Thread.Sleep(MillisecondsPerInterval);
        }
    }
}
