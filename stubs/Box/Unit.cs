// The state of the ventilation unit stand-in and its answer to every call of its HTTP API.
// A seed (units/NAME.json) holds one object per GET: board_info, boxinfoget, boxconfigget,
// ecoinfoget, ecoconfigget, boxprogramget (absent = the unit has no such part, 404), and
// "nodes": [{"info": nodeinfoget, "config": nodeconfigget}]. Set-calls change these objects.
// Failures: an unknown node answers 404 on JSON calls, an unknown module, parameter or value 400;
// command calls answer 200 with FAILED (the app reads both as failure).
// A calibration fails when its zones ask more flow than the fan delivers, i.e. more in all than
// node 1's Capacity (m³/h): a plain unit's zones ask their valves' Capacity, the eco module's zones
// QZone1Max + QZone2Max (in 0.1 m³/h, as the app's calibration page reads them). The unit finds
// that out as its fan starts, so the calibration ends at once, with CalibIsValid false and error 1:
// SPEED_TOO_HIGH on the box ("0x0001"), CALIB_ERROR_ILLEGAL_CONFIGURATION on the eco module
// ("0x00000001").
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Box;

public class Unit
{
    static readonly string[] States = { "AUTO", "AUT1", "AUT2", "AUT3", "MAN1", "MAN2", "MAN3", "EMPT", "CNT1", "CNT2", "CNT3" };
    static readonly string[] ProgramModes = { "INACTIVE", "WORKWEEKWEEKEND", "EVERYDAY" };
    static readonly Dictionary<string, string> CalibCommands = new()
    {
        ["StopCalib"] = "IDLE", ["ConfigMax"] = "CONFIG MAX", ["VerifyLow"] = "VERIFY LOW", ["VerifyHigh"] = "VERIFY HIGH",
    };

    readonly JsonObject seed;
    readonly TimeSpan calibTime;
    long clockOffset;            // the unit's clock = wall clock + offset (Unix seconds)
    DateTime? calibStart;        // set while a calibration started with StartCalib runs

    public string Name { get; }
    /// <summary>The whole state; read or change it under a lock on this Unit.</summary>
    public JsonObject State { get; }
    /// <summary>Node 1's serial number: the unit's unique ID in the app.</summary>
    public string Serial => (string)Node(1)["info"]["serialnb"];

    public Unit(string name, TimeSpan calibTime)
    {
        Name = name;
        this.calibTime = calibTime;
        using (var stream = File.Exists(name) ? File.OpenRead(name)
            : typeof(Unit).Assembly.GetManifestResourceStream($"units/{name}.json") ?? throw new ArgumentException($"no seed units/{name}.json"))
            seed = JsonNode.Parse(stream).AsObject();
        State = seed.DeepClone().AsObject();
        var time = State["boxinfoget"]?["General"]?["Time"];
        if (time != null)
            clockOffset = long.Parse((string)time) - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (State["ecoinfoget"]?["EcoFanCalibInfo"] is JsonObject eco)
            eco["CalibTotalTime"] = (int)Math.Ceiling(calibTime.TotalSeconds);
    }

    /// <summary>Answers one request: path (e.g. /nodeinfoget) and raw query (e.g. ?node=1). Returns status and body.</summary>
    public (int Status, string Body) Answer(string path, string rawQuery)
    {
        var q = ParseQuery(rawQuery);
        lock (this)
        {
            Tick();
            switch (path)
            {
                case "/board_info": case "/boxinfoget": case "/boxconfigget":
                case "/ecoinfoget": case "/ecoconfigget": case "/boxprogramget":
                    return Json(State[path.Substring(1)]);
                case "/nodelist":
                    return Json(new JsonObject { ["nodelist"] = new JsonArray(Nodes.Select(n => (JsonNode)Num(n["info"]["node"])).ToArray()) });
                case "/nodeinfoget": return Json(Node(q)?["info"]);
                case "/nodeconfigget": return Json(Node(q)?["config"]);
                case "/nodeconfigset": return NodeConfigSet(q);
                case "/boxconfigset": return ConfigSet(State["boxconfigget"], q);
                case "/ecoconfigset": return ConfigSet(State["ecoconfigget"], q);
                case "/boxprogramadd": case "/boxprogramdel": case "/boxprogramedit": return ProgramSet(path, q);
                case "/boxsetinstall": return Command(SetInstall(Get(q, "set")));
                case "/boxsetcalib": return Command(SetCalib(Get(q, "set")));
                case "/boxsettime":
                    if (!long.TryParse(Get(q, "time"), out var time))
                        return Command(false);
                    clockOffset = time - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    Tick();
                    return Command(true);
                case "/boxclearnetwork":
                    foreach (var n in Nodes.Where(n => Num(n["info"]["node"]) != 1 && (string)n["info"]["netw"] != "VIRT").ToList())
                        ((JsonArray)State["nodes"]).Remove(n);
                    return Command(true);
                default:
                    if (path.StartsWith("/node") && NodeCommand(path, Node(q), Get(q, "value")) is bool ok)
                        return Command(ok);
                    return (404, "Not Found");
            }
        }
    }

    IEnumerable<JsonNode> Nodes => State["nodes"].AsArray();

    JsonNode Node(long n) => Nodes.FirstOrDefault(x => Num(x["info"]["node"]) == n);

    JsonNode Node(Dictionary<string, string> q) => long.TryParse(Get(q, "node"), out var n) ? Node(n) : null;

    static long Num(JsonNode n) => (long)n;

    static string Get(Dictionary<string, string> q, string key) => q.TryGetValue(key, out var v) ? v : null;

    /// <summary>Percent-decodes only: a literal '+' stays '+', as the unit reads it.</summary>
    static Dictionary<string, string> ParseQuery(string raw)
    {
        var q = new Dictionary<string, string>();
        foreach (var part in (raw ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var i = part.IndexOf('=');
            var key = Uri.UnescapeDataString(i < 0 ? part : part.Substring(0, i));
            q.TryAdd(key, i < 0 ? "" : Uri.UnescapeDataString(part.Substring(i + 1)));
        }
        return q;
    }

    static (int, string) Json(JsonNode node) => node == null ? (404, "Not Found") : (200, node.ToJsonString());

    static (int, string) Command(bool ok) => (200, ok ? "SUCCESS" : "FAILED");

    static (int, string) Bad => (400, "Bad Request");

    /// <summary>Moves the clock and a running calibration on to now.</summary>
    void Tick()
    {
        if (State["boxinfoget"]?["General"] is JsonObject general && general["Time"] != null)
            general["Time"] = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + clockOffset).ToString();
        if (calibStart == null)
            return;
        var fan = State["ecoconfigget"]?["EcoFan"];
        var asked = fan != null ? ((int)fan["QZone1Max"]["Val"] + (int)fan["QZone2Max"]["Val"]) / 10.0
            : Nodes.Where(n => ((string)n["info"]["devtype"]).StartsWith("VLV")).Sum(n => (int)n["config"]["Capacity"]["Val"]);
        var error = asked > (int)Node(1)["config"]["Capacity"]["Val"] ? 1 : 0;
        var elapsed = error == 0 ? DateTime.UtcNow - calibStart.Value : calibTime;
        var eco = State["ecoinfoget"]?["EcoFanCalibInfo"];
        if (eco != null)
            eco["CalibRemainingTime"] = Math.Max(0, (int)Math.Ceiling((calibTime - elapsed).TotalSeconds));
        if (elapsed < calibTime)
            return;
        calibStart = null;
        foreach (var section in CalibSections())
        {
            section["CalibState"] = "IDLE";
            if (section.ContainsKey("CalibIsValid"))
                section["CalibIsValid"] = error == 0;
            if (section.ContainsKey("CalibError"))
                section["CalibError"] = CalibError(section, error);
        }
    }

    /// <summary>A calibration error code as the section holds it: 8 hex digits on the eco module, 4 on the box.</summary>
    static string CalibError(JsonObject section, int code) => "0x" + code.ToString(section.ContainsKey("CalibRemainingTime") ? "X8" : "X4");

    /// <summary>The calibration parts this unit has: box Calibration, EnergyCalib, eco EcoFanCalibInfo.</summary>
    IEnumerable<JsonObject> CalibSections() => new[]
    {
        State["boxinfoget"]?["Calibration"], State["boxinfoget"]?["EnergyCalib"], State["ecoinfoget"]?["EcoFanCalibInfo"],
    }.OfType<JsonObject>();

    bool SetCalib(string command)
    {
        if (command == "StartCalib")
        {
            calibStart = DateTime.UtcNow;
            foreach (var section in CalibSections())
            {
                section["CalibState"] = "CALIBRATING";
                if (section.ContainsKey("CalibIsValid"))
                    section["CalibIsValid"] = false;
                if (section.ContainsKey("CalibError"))
                    section["CalibError"] = CalibError(section, 0);
                if (section.ContainsKey("CalibRemainingTime"))
                    section["CalibRemainingTime"] = section["CalibTotalTime"].DeepClone();
            }
            return true;
        }
        if (command == null || !CalibCommands.TryGetValue(command, out var state))
            return false;
        calibStart = null;
        foreach (var section in CalibSections())
            section["CalibState"] = state;
        return true;
    }

    bool SetInstall(string set)
    {
        var general = State["boxinfoget"]?["General"];
        if (general == null || (set != "1" && set != "0"))
            return false;
        general["InstallerState"] = set == "1" ? "INSTALLER" : "OPERATIONAL";
        return true;
    }

    /// <summary>nodesetoperstate, nodeshow, nodesetlinkmode, nodereset, nodeloaddefaults, nodesetoverrule/parent/asso; null when the path is none of these.</summary>
    bool? NodeCommand(string path, JsonNode node, string value)
    {
        var info = node?["info"];
        switch (path)
        {
            case "/nodesetoperstate":
                if (info == null || !States.Contains(value))
                    return false;
                var config = node["config"];
                info["state"] = value;
                info["mode"] = value.StartsWith("AUT") ? "AUTO" : "MANU";
                info["cntdwn"] = value.StartsWith("AUT") && value != "AUTO" ? 600 * (value[3] - '0')
                    : value.StartsWith("MAN") && config["ManualTimeout"] != null ? 60 * Num(config["ManualTimeout"]["Val"]) : 0;
                var level = value == "EMPT" ? "1" : value.StartsWith("MAN") || value.StartsWith("CNT") ? value.Substring(3) : null;
                if (level != null && config["Manual" + level] != null)
                {
                    info["trgt"] = Num(config["Manual" + level]["Val"]);
                    info["actl"] = Num(config["Manual" + level]["Val"]);
                }
                return true;
            case "/nodeshow":
            case "/nodesetlinkmode":
                if (info == null || (value != "1" && value != "0"))
                    return false;
                var flag = path == "/nodeshow" ? "show" : "link";
                if (flag == "link")
                    foreach (var other in Nodes)
                        other["info"]["link"] = false;
                info[flag] = value == "1";
                return true;
            case "/nodereset":
                if (info == null)
                    return false;
                if ((string)info["state"] != "-")
                    info["state"] = "AUTO";
                info["cerr"] = 0;
                return true;
            case "/nodeloaddefaults":
                var original = seed["nodes"].AsArray().FirstOrDefault(x => Num(x["info"]["node"]) == Num(info?["node"] ?? 0));
                if (original == null)
                    return false;
                node["config"] = original["config"].DeepClone();
                return true;
            case "/nodesetoverrule":
            case "/nodesetparent":
            case "/nodesetasso":
                if (info == null || !int.TryParse(value, out var v) || v < 0 || v > 255)
                    return false;
                info[path == "/nodesetoverrule" ? "ovrl" : path == "/nodesetparent" ? "prnt" : "asso"] = v;
                return true;
        }
        return null;
    }

    (int, string) NodeConfigSet(Dictionary<string, string> q)
    {
        var node = Node(q);
        if (node == null)
            return (404, "Not Found");
        var config = node["config"].AsObject();
        var para = Get(q, "para");
        var value = Get(q, "value");
        if (para == "Location" && value != null)
        {
            // Kept URL-encoded, as the unit sends it; the app decodes it on reading.
            config["Location"] = Uri.EscapeDataString(value);
            node["info"]["location"] = Uri.EscapeDataString(value);
            return Json(config);
        }
        if (para == null || para == "node" || config[para] is not JsonObject entry || !SetVal(entry, value))
            return Bad;
        return Json(config);
    }

    (int, string) ConfigSet(JsonNode config, Dictionary<string, string> q)
    {
        if (config == null)
            return (404, "Not Found");
        string mod = Get(q, "mod"), para = Get(q, "para");
        if (mod == null || para == null || config[mod]?[para] is not JsonObject entry || !SetVal(entry, Get(q, "value")))
            return Bad;
        int val = (int)entry["Val"], percent = (int)Math.Round(100.0 * val / Math.Max(1, (int)entry["Max"]));
        // Couplings that the app reads back: the program mode, and the fan levels the wizards show.
        if (mod == "Energy" && para.StartsWith("ProgramModeZone") && State["boxprogramget"]?["Zone" + para.Substring(15)] is JsonObject zone)
            zone["Mode"] = ProgramModes[Math.Clamp(val, 0, 2)];
        if (mod == "Energy" && para.StartsWith("CalibPin") && State["boxinfoget"]?["EnergyFan"] is JsonObject supply)
            supply["SupplyFanPwmPercentage"] = percent;
        if (mod == "Energy" && para == "CalibPoutMax" && State["boxinfoget"]?["EnergyFan"] is JsonObject exhaust)
            exhaust["ExhaustFanPwmPercentage"] = percent;
        if (mod == "EcoFan" && para.StartsWith("PZone") && State["ecoinfoget"]?["EcoFanInfo"] is JsonObject fan)
            fan["FanPWMLevel"] = (int)Math.Ceiling(percent * 425.97);
        return Json(config);
    }

    /// <summary>Sets a {Val,Min,Inc,Max} entry to value, clamped to [Min, Max].</summary>
    static bool SetVal(JsonObject entry, string value)
    {
        if (!int.TryParse(value, out var v))
            return false;
        entry["Val"] = Math.Clamp(v, (int)entry["Min"], (int)entry["Max"]);
        return true;
    }

    /// <summary>boxprogramadd/del/edit: points Point1..Point8 stay without gaps; the answer is the whole table.</summary>
    (int, string) ProgramSet(string path, Dictionary<string, string> q)
    {
        var table = State["boxprogramget"];
        if (table == null)
            return (404, "Not Found");
        var zone = Get(q, "zone");
        var prog = Get(q, "prog") == "Workweek" ? "WorkWeek" : Get(q, "prog");
        if ((zone != "Zone1" && zone != "Zone2") || table[zone] is not JsonObject zp || (prog != "WorkWeek" && prog != "Weekend" && prog != "Everyday"))
            return Bad;
        if (zp[prog] is not JsonObject list)
            zp[prog] = list = new JsonObject();
        var points = Enumerable.Range(1, 8).Select(i => list["Point" + i]).TakeWhile(p => p != null).ToList();
        if (path == "/boxprogramadd")
        {
            if (points.Count == 8)
                return (409, "Conflict");
            list["Point" + (points.Count + 1)] = points.LastOrDefault()?.DeepClone() ?? new JsonObject { ["Time"] = "0:00", ["Value"] = 50 };
            return Json(table);
        }
        var point = Get(q, "point") ?? "";
        if (!point.StartsWith("Point") || !int.TryParse(point.Substring(5), out var k) || k < 1 || k > points.Count)
            return Bad;
        if (path == "/boxprogramdel")
        {
            points.RemoveAt(k - 1);
            for (int i = 1; i <= 8; i++)
                list.Remove("Point" + i);
            for (int i = 0; i < points.Count; i++)
                list["Point" + (i + 1)] = points[i].DeepClone();
            return Json(table);
        }
        var time = Regex.Match(Get(q, "time") ?? "", @"^(\d{1,2}):(\d{2})$");
        if (!time.Success || int.Parse(time.Groups[1].Value) > 23 || int.Parse(time.Groups[2].Value) > 59
            || !int.TryParse(Get(q, "value"), out var value) || value < 0 || value > 100)
            return Bad;
        list[point] = new JsonObject { ["Time"] = $"{int.Parse(time.Groups[1].Value)}:{time.Groups[2].Value}", ["Value"] = value };
        return Json(table);
    }
}
