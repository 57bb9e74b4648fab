// Stand-in for the Flex refrigeration controller: a TCP server on loopback speaking the JSON protocol of the app's
// TCPClient (each request is one UTF-8 JSON object without delimiter, answered by one JSON object on the same connection;
// paged lists are asked page by page on one connection). Its state (device infos, boards, display and controller parameters,
// realtime values, log_1.cfg and log days, stored files, Wi-Fi networks around) is loaded from flexdevice-data.json and
// changed by the requests as the controller would. Realtime values and the generated log samples follow the device clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FlexDevice
{
    public class DisplayParam { public string Name; public string Value; public string Def; }
    public class Param { public string Name; public float Value, Min, Max, Def; public int Pco; public float Step; public string Uom, Prm; }
    // Value = Value + (parameter Param in real units) + Amp * sin(2π t / Period), rounded to Format decimals.
    public class RealtimeEntry { public string Name, Param, Uom; public float Value, Amp; public double Period = 600; public int Format; }
    public class LogField { public string Name; public int Size, Offset, Format, Pco; public string Uom; }
    // An event sets Mask in Field (ALARMS_CTR, FAULTS_CTR, WARNINGS_CTR) from Start on Day (relative to the device's today) for Minutes.
    public class LogEvent { public string Field, Start; public ulong Mask; public int Day, Minutes; [JsonIgnore] public bool Cleared; }
    public class Network { public string Ssid, Auth, Pwd, Ip, Netmask, Gw; public int Rssi; }

    public class FlexData
    {
        public Dictionary<string, string> Info = new Dictionary<string, string>();
        public List<Dictionary<string, string>> Boards = new List<Dictionary<string, string>>();
        public List<DisplayParam> Display = new List<DisplayParam>();
        public List<Param> Params = new List<Param>();
        public List<RealtimeEntry> Realtime = new List<RealtimeEntry>();
        public List<LogField> LogCfg = new List<LogField>();
        public int LogDays = 4;
        public List<LogEvent> Events = new List<LogEvent>();
        public List<Network> Networks = new List<Network>();
        public Dictionary<string, string> Files = new Dictionary<string, string>();
        public bool On = true;
    }

    public class FlexController
    {
        const string Ok = "NO_ERROR";
        static readonly string[] InfoNames = { "SNR", "MDR", "DSC", "WLS", "WLP", "WES", "WEP", "CURRENT IP", "CURRENT NETMASK", "CURRENT GW",
            "CURRENT STATION STATUS", "SRV", "REG", "DFN", "CF1", "MAC ADDRESS" };
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,   // ASCII on the wire: the app decodes each 8 KB read on its own
        };

        readonly object gate = new object();
        readonly Dictionary<string, MemoryStream> uploads = new Dictionary<string, MemoryStream>();
        TcpListener listener;

        public FlexData Data { get; }
        public TimeSpan ClockOffset { get; set; }
        public DateTime Now => DateTime.Now + ClockOffset;
        public DateTime? LogsClearedAt { get; set; }
        public bool Light { get; set; }
        public bool Defrost { get; set; }
        public int Reboots { get; set; }
        public string RedirectionServer { get; set; }
        public Dictionary<string, byte[]> ConfigFiles { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, byte[]> Firmwares { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, byte[]> OtherFiles { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public List<string> AppliedFiles { get; } = new List<string>();
        public List<string> Requests { get; } = new List<string>();
        public int Port { get; private set; }

        public FlexController(string dataFile = null)
        {
            Data = JsonConvert.DeserializeObject<FlexData>(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "flexdevice-data.json")), Json);
            foreach (var f in Data.Files)
                ConfigFiles[f.Key] = Encoding.UTF8.GetBytes(f.Value);
            Station();
        }

        public int Cid { get => int.TryParse(Disp("CID"), out var c) ? c : 0; set { lock (gate) SetDisp("CID", value.ToString()); } }
        public string AccessPointName => Data.Info["WLS"];
        public string AccessPointPassword => Data.Info["WLP"];
        public string StationStatus => Data.Info["CURRENT STATION STATUS"];
        public string Disp(string name) => Data.Display.FirstOrDefault(p => p.Name == name)?.Value;
        public Param Parameter(string name) => Data.Params.FirstOrDefault(p => p.Name == name);
        public float? ParameterValue(string name) => Parameter(name) is Param p ? p.Value / (float)Math.Pow(10, p.Pco) : (float?)null;

        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Accept);
        }

        public void Stop() => listener?.Stop();

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        // Reads JSON objects (braces counted outside strings) and answers each one.
        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var buffer = new byte[8192];
                    var message = new List<byte>();
                    int depth = 0, count;
                    bool inString = false, escaped = false;
                    while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        for (int i = 0; i < count; i++)
                        {
                            byte b = buffer[i];
                            if (depth == 0 && b != '{') continue;
                            message.Add(b);
                            if (inString) { if (escaped) escaped = false; else if (b == '\\') escaped = true; else if (b == '"') inString = false; }
                            else if (b == '"') inString = true;
                            else if (b == '{') depth++;
                            else if (b == '}' && --depth == 0)
                            {
                                var reply = Encoding.UTF8.GetBytes(Handle(Encoding.UTF8.GetString(message.ToArray())));
                                await stream.WriteAsync(reply, 0, reply.Length);
                                message.Clear();
                            }
                        }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
            }
        }

        public string Handle(string text)
        {
            JObject r;
            try { r = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }); }
            catch (JsonException) { return JsonConvert.SerializeObject(new { rep = "", id = 0, error = "ERR_CMD_FORMAT" }, Json); }
            string req = (string)r["req"];
            int id = (int?)r["id"] ?? 0, page = (int?)r["page"] ?? 0, board = (int?)r["board_address"] ?? 0;
            object reply;
            lock (gate)
            {
                Requests.Add(req);
                try { reply = Dispatch(req, id, page, board, r); }
                catch (Exception) { reply = Answer(req, id, "ERR_CMD_FORMAT"); }   // missing or malformed fields
            }
            return JsonConvert.SerializeObject(reply, Json);
        }

        static object Answer(string req, int id, string error) => new { rep = req, id, error };

        // A page of a list: the items and whether it is the last page.
        static (List<T> items, int end) Page<T>(IEnumerable<T> all, int page, int size)
        {
            var list = all.ToList();
            return (list.Skip(page * size).Take(size).ToList(), (page + 1) * size >= list.Count ? 1 : 0);
        }

        object Dispatch(string req, int id, int page, int board, JObject r)
        {
            switch (req)
            {
                case "info_read":
                    var data = InfoNames.Select(n => new { name = n, value = Disp(n) ?? (Data.Info.TryGetValue(n, out var v) ? v : "") });
                    return new
                    {
                        rep = req, id, page, end = page >= 1 ? 1 : 0,
                        data = page == 0 ? data.ToList<object>() : new List<object>(),
                        boards = page == 1 ? Data.Boards.Select(b => b.Select(kv => new { name = kv.Key, value = kv.Value }).ToList()).ToList<object>() : new List<object>(),
                    };
                case "realtime_read":
                {
                    var now = Now;
                    var (items, end) = Page(board == 1 ? Data.Realtime : new List<RealtimeEntry>(), page, 16);
                    return new
                    {
                        rep = req, id, page, end, board_address = board, is_active = 1, dvs = Data.On ? 1 : 0,
                        data = items.Select(e => new { name = e.Name, value = Value(e.Name, now), format = e.Format, uom = e.Uom ?? "" }),
                    };
                }
                case "params_read" when board == 0:
                {
                    var (items, end) = Page(Data.Display, page, 10);
                    return new { rep = req, id, page, end, board_address = board, @params = items.Select(p => new { name = p.Name, value = p.Value, def = p.Def ?? "" }) };
                }
                case "params_read":
                {
                    var (items, end) = Page(board == 1 ? Data.Params : new List<Param>(), page, 12);
                    return new { rep = req, id, page, end, board_address = board, @params = items };
                }
                case "params_write":
                    foreach (var p in (JArray)r["params"])
                    {
                        string name = (string)p["name"], error = board == 0 ? WriteDisplay(name, (string)p["value"]) : WriteParameter(name, (float)p["value"]);
                        if (error != Ok) return Answer(req, id, error);
                    }
                    return Answer(req, id, Ok);
                case "configure_access_point":
                    var ap = r["Flex Access Point"];
                    string apName = (string)ap["ssid"], mac = Data.Info["MAC ADDRESS"];
                    Data.Info["WLS"] = apName.StartsWith("FLEX_AP_") ? apName : $"FLEX_AP_{mac.Substring(mac.Length - 2)}_{apName}";
                    Data.Info["WLP"] = (string)ap["pwd"];
                    return Answer(req, id, Ok);
                case "log_read_days":
                    return new { rep = req, id, data = LogDays().Select(d => new { name = $"{d:yyyyMMdd}_1.DAT" }) };
                case "log_delete":
                    LogsClearedAt = Now;
                    return Answer(req, id, Ok);
                case "clear_events_queue":
                    Data.Events.ForEach(e => e.Cleared = true);
                    return Answer(req, id, Ok);
                case "file_read":
                {
                    var f = r["file"];
                    string name = (string)f["name"];
                    int offset = (int)f["offset"];
                    var content = ReadFile(name) ?? new byte[0];
                    var chunk = content.Skip(offset).Take(1024).ToArray();
                    return new { rep = req, id, end = offset + chunk.Length >= content.Length ? 1 : 0, file = new { name, type = (int?)f["type"] ?? 0, offset, chunk = Convert.ToBase64String(chunk) } };
                }
                case "upload_firmware":
                case "params_write_file":
                case "file_write":
                    return Answer(req, id, WriteFile(req, r));
                case "set_time":
                    var t = r["time"];
                    ClockOffset = new DateTime((int)t["year"], (int)t["month"], (int)t["day"], (int)t["hh"], (int)t["mm"], (int)t["ss"]) - DateTime.Now;
                    return Answer(req, id, Ok);
                case "force_light":
                    Light = (int)r["light"] != 0;
                    return Answer(req, id, Ok);
                case "request_defrost":
                case "stop_defrost":
                    Defrost = req == "request_defrost";
                    return Answer(req, id, Ok);
                case "update_periph_parameters":
                    return Answer(req, id, Apply((string)r["file"]["name"]));
                case "log_read_day":
                {
                    string day = (string)r["day"];
                    var date = DateTime.ParseExact(day.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture);
                    var samples = day.EndsWith("_1.DAT") ? Samples(date) : new List<DateTime>();
                    var (items, end) = Page(samples, page, 360);
                    return new
                    {
                        rep = req, id, page, end, day,
                        log = new { names = string.Join(",", Data.LogCfg.Select(f => f.Name)), samples = items.Select(s => new { values = Convert.ToBase64String(Record(s)) }) },
                    };
                }
                case "wifi_scan":
                    return new { rep = req, id, aps = Data.Networks.Select(n => new { ssid = n.Ssid, auth = n.Auth, rssi = n.Rssi }) };
                case "wifi_set":
                    SetDisp("WES", (string)r["ap"]["ssid"]);
                    SetDisp("WEP", (string)r["ap"]["pwd"] ?? "");
                    RedirectionServer = (string)r["redirection_server"]?["name"];
                    Station();
                    return Answer(req, id, Ok);
                case "wifi_disconnect":
                    SetDisp("WES", "");
                    SetDisp("WEP", "");
                    Station();
                    return Answer(req, id, Ok);
                case "request_programming":
                    return Answer(req, id, Program());
                case "firmwares_delete":
                    Firmwares.Clear();
                    return Answer(req, id, Ok);
                case "params_delete_files":
                    ConfigFiles.Clear();
                    return Answer(req, id, Ok);
                case "request_reboot":
                    Reboots++;
                    return Answer(req, id, Ok);
                case "params_list_files":
                    return new { rep = req, id, data = ConfigFiles.Keys.Select(n => new { name = n }) };
                default:
                    return Answer(req, id, "ERR_CMD_UNKNOWN");
            }
        }

        void SetDisp(string name, string value)
        {
            var p = Data.Display.FirstOrDefault(x => x.Name == name);
            if (p == null) Data.Display.Add(p = new DisplayParam { Name = name, Def = "" });
            p.Value = value;
        }

        string WriteDisplay(string name, string value)
        {
            if (Disp(name) == null) return "ERR_CMD_NORES";
            SetDisp(name, value ?? "");
            if (name == "WES" || name == "WEP") Station();
            return Ok;
        }

        // value arrives multiplied by 10^pco, as the controller keeps it
        string WriteParameter(string name, float value)
        {
            var p = Parameter(name);
            if (p == null) return "ERR_CMD_NORES";
            if (p.Prm != "RW_READWRITE" || value < p.Min || value > p.Max) return "ERR_CMD_GENERIC";
            p.Value = (float)Math.Round(value);
            return Ok;
        }

        // The station (router) connection follows the stored WES/WEP: it gets an address when they match a network around.
        void Station()
        {
            string ssid = Disp("WES") ?? "", pwd = Disp("WEP") ?? "";
            var n = ssid == "" ? null : Data.Networks.FirstOrDefault(x => x.Ssid == ssid && (x.Pwd ?? "") == pwd);
            Data.Info["CURRENT STATION STATUS"] = n != null ? "STA_GOT_IP" : "STA_DISCONNECTED";
            Data.Info["CURRENT IP"] = n?.Ip ?? "0.0.0.0";
            Data.Info["CURRENT NETMASK"] = n?.Netmask ?? "0.0.0.0";
            Data.Info["CURRENT GW"] = n?.Gw ?? "0.0.0.0";
        }

        byte[] ReadFile(string name)
        {
            if (name == "log_1.cfg") return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Data.LogCfg, Json));
            foreach (var files in new[] { ConfigFiles, Firmwares, OtherFiles })
                if (files.TryGetValue(name, out var bytes)) return bytes;
            return null;
        }

        // Chunks arrive in order with their offset; the last one has end 1 and stores the file.
        string WriteFile(string req, JObject r)
        {
            var f = r["file"];
            string name = (string)f["name"], key = req + "/" + name;
            int offset = (int)f["offset"];
            if (offset == 0) uploads[key] = new MemoryStream();
            if (!uploads.TryGetValue(key, out var stream) || stream.Length != offset) return "ERR_CMD_FORMAT";
            var bytes = Convert.FromBase64String((string)f["chunk"]);
            stream.Write(bytes, 0, bytes.Length);
            if ((int?)r["end"] == 1)
            {
                (req == "upload_firmware" ? Firmwares : req == "params_write_file" ? ConfigFiles : OtherFiles)[name] = stream.ToArray();
                uploads.Remove(key);
            }
            return Ok;
        }

        // Applies a stored configuration file of NAME=VALUE lines (';' starts a comment): a .DIS sets display parameters,
        // a .CTA the controller's parameters (values in real units); a .CTB is for a second controller board this device lacks.
        string Apply(string name)
        {
            if (!ConfigFiles.TryGetValue(name, out var bytes)) return "ERR_CMD_NORES";
            foreach (var line in Encoding.UTF8.GetString(bytes).Split('\n').Select(l => l.Split(';')[0].Trim()).Where(l => l.Contains('=')))
            {
                string key = line.Substring(0, line.IndexOf('=')).Trim(), value = line.Substring(line.IndexOf('=') + 1).Trim();
                if (name.EndsWith(".DIS", StringComparison.OrdinalIgnoreCase)) SetDisp(key, value);
                else if (name.EndsWith(".CTA", StringComparison.OrdinalIgnoreCase) && Parameter(key) is Param p
                         && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var real))
                    p.Value = (float)Math.Round(real * Math.Pow(10, p.Pco));
            }
            AppliedFiles.Add(name);
            return Ok;
        }

        // Flashes the uploaded firmwares: each image starts with "FLEXFW BOARD=<id> REV=<revision>[M]".
        string Program()
        {
            if (Firmwares.Count == 0) return "ERR_CMD_NORES";
            foreach (var image in Firmwares.Values)
            {
                var m = Regex.Match(Encoding.ASCII.GetString(image, 0, Math.Min(image.Length, 64)), @"^FLEXFW BOARD=(\d+) REV=(\d+M?)");
                var board = Data.Boards.FirstOrDefault(b => m.Success && b["BOARD ID"] == m.Groups[1].Value);
                if (board == null) return "ERR_CMD_IO";
                board["FW REVISION"] = m.Groups[2].Value;
            }
            Firmwares.Clear();
            Reboots++;
            return Ok;
        }

        // ----- values over time -----

        ulong Bits(string field, DateTime t, bool realtime)
        {
            ulong bits = 0;
            foreach (var e in Data.Events.Where(e => e.Field == field && !(realtime && e.Cleared)))
            {
                var start = Now.Date.AddDays(e.Day) + TimeSpan.Parse(e.Start, CultureInfo.InvariantCulture);
                if (t >= start && t < start.AddMinutes(e.Minutes)) bits |= e.Mask;
            }
            if (field == "ALARMS_CTR")   // high / low temperature against ALH / ALL
            {
                float s1 = Value("S1_NTC", t);
                if (s1 > ParameterValue("ALH")) bits |= 1;
                if (s1 < ParameterValue("ALL")) bits |= 8;
            }
            return bits;
        }

        public float Value(string name, DateTime t)
        {
            switch (name)
            {
                case "YEAR": return t.Year;
                case "MONTH": return t.Month;
                case "DAY": return t.Day;
                case "HOUR": return t.Hour;
                case "MIN": return t.Minute;
                case "SEC": return t.Second;
                case "ALARMS_CTR": case "FAULTS_CTR": case "WARNINGS_CTR": return Bits(name, t, true);
                case "DVS_CTR": return Data.On ? 1 : 0;
                case "LIGHT_ST": return Light ? 1 : 0;
                case "ACTIONS": return Defrost ? 1 << 8 : 0;
                case "DIGOUT_CTR":   // U1 compressor while above the setpoint, U2 fans, U3 defrost, U4 light
                    return (!Defrost && Value("S1_NTC", t) > ParameterValue("SPU") ? 1 : 0) | 2 | (Defrost ? 4 : 0) | (Light ? 8 : 0);
            }
            var e = Data.Realtime.FirstOrDefault(x => x.Name == name);
            if (e == null) return ParameterValue(name) ?? 0;
            double seconds = (t - DateTime.UnixEpoch).TotalSeconds;
            double v = e.Value + (e.Param != null ? ParameterValue(e.Param) ?? 0 : 0) + e.Amp * Math.Sin(2 * Math.PI * seconds / e.Period);
            return (float)Math.Round(v, e.Format);
        }

        // ----- logs: one record every 30 s from LogDays ago (or the last log_delete) until now -----

        DateTime LogStart
        {
            get
            {
                var start = Now.Date.AddDays(1 - Data.LogDays);
                if (LogsClearedAt is DateTime c && c > start) start = c.Date.AddSeconds(Math.Ceiling(c.TimeOfDay.TotalSeconds / 30) * 30);
                return start;
            }
        }

        List<DateTime> Samples(DateTime day)
        {
            var list = new List<DateTime>();
            DateTime now = Now, start = LogStart;
            for (var t = day.Date; t < day.Date.AddDays(1) && t <= now; t = t.AddSeconds(30))
                if (t >= start) list.Add(t);
            return list;
        }

        IEnumerable<DateTime> LogDays()
        {
            for (var d = LogStart.Date; d <= Now.Date; d = d.AddDays(1))
                if (Samples(d).Count > 0) yield return d;
        }

        // Packs the fields as log_1.cfg says: little-endian integers of value * 10^pco; CRC is the XOR of the bytes before it.
        public byte[] Record(DateTime t)
        {
            var record = new byte[Data.LogCfg.Max(f => f.Offset + f.Size / 8)];
            foreach (var f in Data.LogCfg.OrderBy(f => f.Offset))
            {
                long raw = f.Name == "CRC" ? record.Take(f.Offset).Aggregate(0, (a, b) => a ^ b)
                    : f.Name is "ALARMS_CTR" or "FAULTS_CTR" or "WARNINGS_CTR" ? (long)Bits(f.Name, t, false)
                    : (long)Math.Round(Value(f.Name, t) * Math.Pow(10, f.Pco));
                for (int i = 0; i < f.Size / 8; i++) record[f.Offset + i] = (byte)(raw >> (8 * i));
            }
            return record;
        }
    }
}
