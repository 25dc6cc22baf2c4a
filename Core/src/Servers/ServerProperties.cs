/*
 * Keeps one server's settings text as an in-memory map of key/value strings and turns it back into
 * file text. Data enters either from the default constructors, which fill every known key through
 * each getter/setter pair, or from the line-parsing constructor, which copies entries and comment
 * lines as they are. Getters read the shared map and convert text to bool, int or string, falling
 * back to a fixed default when the key is missing, empty or unparsable. Setters turn typed values
 * into text and overwrite the entry. ToString walks the same map to produce the text again,
 * rewriting comment and stamp lines along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Servers;

/// <summary>
/// Holds one server's settings file as key/value pairs and writes it back in the file's key=value
/// layout. Keys are matched without regard to case, so "MOTD" and "motd" are the same entry.
/// </summary>
public class ServerProperties
{
    /// <summary>
    /// The initializer runs for all three constructors, including the one that chains through
    /// this(), so the map exists before any getter or setter is called.
    /// </summary>
    private Dictionary<string, string>? _properties = new(StringComparer.InvariantCultureIgnoreCase);

    /// <summary>
    /// Starts from an empty map. Each getter therefore returns its built-in default, and the paired
    /// setter stores it. A fresh instance ends up holding the full default set, added in the order
    /// listed here.
    /// </summary>
    public ServerProperties()
    {
        // The map is empty at this point, so each getter returns its default and the setter stores
        // it as text. Here GetAllowFlight gives false and "allow-flight" is stored as "false".
        SetAllowFlight(GetAllowFlight());
        SetAllowNether(GetAllowNether());
        // The setter stores the number, so the default difficulty is written as "0", not as a
        // name.
        SetDifficulty(GetDifficulty());
        SetEnableCommandBlock(GetEnableCommandBlock());
        SetEnableQuery(GetEnableQuery());
        SetEnableRcon(GetEnableRcon());
        SetForceGamemode(GetForceGamemode());
        // The default game mode is stored as the number "0", for the same reason as difficulty.
        SetGamemode(GetGamemode());
        SetGenerateStructures(GetGenerateStructures());
        SetGeneratorSettings(GetGeneratorSettings());
        SetHardcore(GetHardcore());
        SetLevelName(GetLevelName());
        SetLevelSeed(GetLevelSeed());
        SetLevelType(GetLevelType());
        SetMaxBuildHeight(GetMaxBuildHeight());
        // GetMaxPlayers returns an int but SetMaxPlayers takes a string, so the default 20 is
        // stored as "20".
        SetMaxPlayers(GetMaxPlayers().ToString());
        SetMaxTickTime(GetMaxTickTime());
        SetMaxWorldSize(GetMaxWorldSize());
        SetMotd(GetMotd());
        SetNetworkCompressionThreshold(GetNetworkCompressionThreshold());
        SetOnlineMode(GetOnlineMode());
        // SetOpPermissionLevel takes an int, so no conversion is needed here and "4" is stored.
        SetOpPermissionLevel(GetOpPermissionLevel());
        SetPlayerIdleTimeout(GetPlayerIdleTimeout());
        SetPreventProxy(GetPreventProxy());
        SetPvp(GetPvp());
        SetQueryPort(GetQueryPort());
        SetRconPassword(GetRconPassword());
        SetRconPort(GetRconPort());
        SetResourcePack(GetResourcePack());
        SetResourcePackSha1(GetResourcePackSha1());
        // Same conversion as max players: the default 25565 becomes the text "25565".
        SetServerPort(GetServerPort().ToString());
        SetSnooper(GetSnooper());
        SetSpawnAnimals(GetSpawnAnimals());
        SetSpawnMonsters(GetSpawnMonsters());
        SetSpawnNpcs(GetSpawnNpcs());
        SetViewDistance(GetViewDistance());
        // After this call the map holds one entry for every getter above, all as text.
        SetWhitelist(GetWhitelist());
    }

    /// <summary>
    /// Runs the default constructor first, so every default is present. Only the port is then
    /// replaced.
    /// </summary>
    public ServerProperties(int serverPort) : this()
    {
        // The indexer overwrites the "25565" stored by the default constructor. For example, new
        // ServerProperties(25570) makes GetServerPort return 25570.
        _properties["server-port"] = serverPort.ToString();
    }

    /// <summary>
    /// Builds the map only from the given lines. None of the defaults are added here; getters fall
    /// back to their defaults when they read missing keys.
    /// </summary>
    public ServerProperties(IEnumerable<string> configLines)
    {
        // Used only to invent keys for lines that are not settings.
        Random random = new();
        foreach (string line in configLines)
        {
            // A line needs an '=' that is not its first character to count as a setting. Lines
            // such as "=x" are kept like comments instead.
            if (line.Contains("=") && !line.StartsWith("="))
            {
                // Splits only at the first '='. Values may contain '=': "motd=a=b" gives key
                // "motd" and value "a=b".
                string[] parts = line.Split(new[] { '=' }, 2);
                // Neither part is trimmed. "motd = hi" is stored under the key "motd " with the
                // value " hi".
                string key = parts[0];
                // Because the line contains '=' and Split is capped at two parts, parts always has
                // exactly two elements. The value may be empty, as in "level-seed=".
                string value = parts[1];
                // If a key appears twice, the first occurrence wins and later ones are ignored.
                if (!_properties.ContainsKey(key))
                {
                    // Since the comparer ignores case, "PVP=false" followed by "pvp=true" keeps
                    // only "false".
                    _properties.Add(key, value);
                }
            }
            else if (!string.IsNullOrEmpty(line))
            {
                // Comment lines have no key of their own. They are stored as values under a random
                // number so they stay in the map and get written back by ToString.
                _properties.Add(random.Next().ToString(), line);
            }
        }
    }

    /// <summary>
    /// Renders the map as file text, one line per entry, in the map's enumeration order.
    /// </summary>
    public override string ToString()
    {
        // The text is built by repeated string concatenation, one entry at a time.
        string text = "";
        foreach (KeyValuePair<string, string> item in _properties)
        {
            // Entries whose value is null produce no line at all.
            if (item.Value != null)
            {
                // Values starting with '#' are written as they are, without their key. This is how
                // comment lines stored under random keys come back out.
                if (item.Value.StartsWith("#"))
                {
                    // A stored stamp line, in any case, is replaced by a fresh stamp with the
                    // current local time.
                    if (item.Value.StartsWith("#edited by mc server soft at", StringComparison.OrdinalIgnoreCase))
                    {
                        // DateTime.Now is formatted with the current culture, so the stamp text
                        // varies with the machine's settings.
                        text += $"#Edited by MC Server Soft at {DateTime.Now}{Environment.NewLine}";
                        continue;
                    }

                    // Any other comment line is written back unchanged, so the comments from the
                    // parsed input survive a round trip.
                    text = text + item.Value + Environment.NewLine;
                }
                else if (item.Value == "")
                {
                    // A blank line is written in place of an entry whose value is empty.
                    text += Environment.NewLine;
                }
                else
                {
                    // Normal entries come back in key=value form. The key keeps the spelling it
                    // was first stored with.
                    text = text + item.Key + "=" + item.Value + Environment.NewLine;
                }
            }
        }

        // Every line, including the last, ends with Environment.NewLine. An empty map gives "".
        return text;
    }

    /// <summary>
    /// Returns "" for a missing key. Getters therefore treat a missing key and an empty value the
    /// same way.
    /// </summary>
    private string FindPropertyValue(string key)
    {
        // ContainsKey uses the map's case-insensitive comparer, so "Allow-Flight" finds the
        // "allow-flight" entry.
        if (_properties.ContainsKey(key))
        {
            // A value stored as null through a string setter comes back as null here, not "". The
            // getters' IsNullOrEmpty checks cover both cases.
            return _properties[key];
        }
        return "";
    }

    //GetProperties
    public bool GetAllowFlight()
    {
        // Every bool getter follows this pattern. A missing or empty value gives the default.
        // bool.Parse accepts "true" or "false" in any case, with surrounding whitespace. Text such
        // as "yes" or "1" throws a FormatException, and the catch turns it into the same default.
        try
        {
            string text = FindPropertyValue("allow-flight");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool GetAllowNether()
    {
        try
        {
            string text = FindPropertyValue("allow-nether");
            if (string.IsNullOrEmpty(text))
            {
                // Unlike allow-flight, this setting defaults to true, both when it is missing and
                // when it cannot be parsed.
                return true;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    public bool GetEnableCommandBlock()
    {
        try
        {
            string text = FindPropertyValue("enable-command-block");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public int GetDifficulty()
    {
        try
        {
            // Accepts a difficulty name in any case, or a plain number. Anything else gives 0.
            // Example: "Hard" → 3, "2" → 2, "x" → 0.
            string text = FindPropertyValue("difficulty").ToLower().Trim();
            // Names are checked before numbers. A value outside 0–3, such as "7", still passes
            // TryParse and is returned as 7, with no range check.
            return text switch
            {
                "peaceful" => 0,
                "easy" => 1,
                "normal" => 2,
                "hard" => 3,
                _ => int.TryParse(text, out var result) ? result : 0,
            };
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public bool GetEnableQuery()
    {
        try
        {
            string text = FindPropertyValue("enable-query");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool GetEnableRcon()
    {
        try
        {
            string text = FindPropertyValue("enable-rcon");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool GetForceGamemode()
    {
        try
        {
            string text = FindPropertyValue("force-gamemode");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public int GetGamemode()
    {
        try
        {
            // Same scheme as difficulty: a mode name or a number. Unknown text maps to 0. Example:
            // "creative" → 1.
            string text = FindPropertyValue("gamemode").ToLower().Trim();
            // Negative numbers also pass TryParse, so "-1" is returned as -1.
            return text switch
            {
                "survival" => 0,
                "creative" => 1,
                "adventure" => 2,
                "spectator" => 3,
                _ => int.TryParse(text, out var result) ? result : 0,
            };
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public bool GetGenerateStructures()
    {
        try
        {
            string text = FindPropertyValue("generate-structures");
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    /// <summary>
    /// For string getters whose default is "", the empty check matters only for a stored null
    /// value. Such a null is returned as "" rather than null.
    /// </summary>
    public string GetGeneratorSettings()
    {
        try
        {
            string text = FindPropertyValue("generator-settings");
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            return text;
        }
        catch (Exception)
        {
            return "";
        }
    }

    public bool GetHardcore()
    {
        try
        {
            string text = FindPropertyValue("hardcore");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public string GetLevelName()
    {
        try
        {
            string text = FindPropertyValue("level-name");
            if (string.IsNullOrEmpty(text))
            {
                // An empty value also reads back as "world", so SetLevelName("") followed by
                // GetLevelName gives "world".
                return "world";
            }

            return text;
        }
        catch (Exception)
        {
            return "world";
        }
    }

    public string GetLevelSeed()
    {
        try
        {
            string text = FindPropertyValue("level-seed");
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            return text;
        }
        catch (Exception)
        {
            return "";
        }
    }

    public string GetLevelType()
    {
        try
        {
            string text = FindPropertyValue("level-type");
            if (string.IsNullOrEmpty(text))
            {
                // The default is returned as given, in upper case. Any stored text, in any case,
                // is returned unchanged.
                return "DEFAULT";
            }

            return text;
        }
        catch (Exception)
        {
            return "DEFAULT";
        }
    }

    /// <summary>
    /// Returned as raw text and never checked to be a number. The same holds for the other
    /// string-valued numeric getters.
    /// </summary>
    public string GetMaxBuildHeight()
    {
        try
        {
            string text = FindPropertyValue("max-build-height");
            if (string.IsNullOrEmpty(text))
            {
                // Text such as "abc" is returned as it is. Only the empty or missing case falls
                // back to "256".
                return "256";
            }

            return text;
        }
        catch (Exception)
        {
            return "256";
        }
    }

    /// <summary>
    /// Parsed as a number. Text that is not a whole number falls back to 20, the same as a missing
    /// value.
    /// </summary>
    public int GetMaxPlayers()
    {
        try
        {
            string text = FindPropertyValue("max-players");
            if (string.IsNullOrEmpty(text))
            {
                return 20;
            }

            // int.Parse allows surrounding whitespace and a sign, so " -5 " gives -5. "abc" throws
            // a FormatException and "99999999999" throws an OverflowException, and both are caught
            // and give 20.
            return int.Parse(text);
        }
        catch (Exception)
        {
            return 20; 
        }
    }

    public string GetMaxTickTime()
    {
        try
        {
            string text = FindPropertyValue("max-tick-time");
            if (string.IsNullOrEmpty(text))
            {
                return "60000";
            }

            return text;
        }
        catch (Exception)
        {
            return "60000";
        }
    }

    public string GetMaxWorldSize()
    {
        try
        {
            string text = FindPropertyValue("max-world-size");
            if (string.IsNullOrEmpty(text))
            {
                // As with the other string-valued numbers, the value is passed through without
                // parsing.
                return "29999984";
            }

            return text;
        }
        catch (Exception)
        {
            return "29999984";
        }
    }

    public string GetMotd()
    {
        try
        {
            string text = FindPropertyValue("motd");
            if (string.IsNullOrEmpty(text))
            {
                // An empty motd line ("motd=") therefore reads back as this default text, not as
                // an empty message.
                return "A Minecraft Server";
            }

            return text;
        }
        catch (Exception)
        {
            return "A Minecraft Server";
        }
    }

    public string GetNetworkCompressionThreshold()
    {
        try
        {
            string text = FindPropertyValue("network-compression-threshold");
            if (string.IsNullOrEmpty(text))
            {
                return "256";
            }

            return text;
        }
        catch (Exception)
        {
            return "256";
        }
    }

    public bool GetOnlineMode()
    {
        try
        {
            string text = FindPropertyValue("online-mode");
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    /// <summary>
    /// Text that is not a whole number falls back to 4.
    /// </summary>
    public int GetOpPermissionLevel()
    {
        try
        {
            string text = FindPropertyValue("op-permission-level");
            if (string.IsNullOrEmpty(text))
            {
                return 4;
            }

            // This follows the same parse-or-default path as max players. For example, "2" gives 2
            // and "two" gives 4.
            return int.Parse(text);
        }
        catch (Exception)
        {
            return 4;
        }
    }

    public string GetPlayerIdleTimeout()
    {
        try
        {
            string text = FindPropertyValue("player-idle-timeout");
            if (string.IsNullOrEmpty(text))
            {
                // "0" is the default here, so a missing key and an explicit
                // "player-idle-timeout=0" read the same.
                return "0";
            }

            return text;
        }
        catch (Exception)
        {
            return "0";
        }
    }

    public bool GetPreventProxy()
    {
        try
        {
            // The getter and its setter both use the key "prevent-proxy-connections", which is
            // longer than the method names.
            string text = FindPropertyValue("prevent-proxy-connections");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool GetPvp()
    {
        try
        {
            string text = FindPropertyValue("pvp");
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    public string GetQueryPort()
    {
        try
        {
            string text = FindPropertyValue("query.port");
            if (string.IsNullOrEmpty(text))
            {
                // This default equals the server port default, so an unset query port reads the
                // same as an unset server port.
                return "25565";
            }

            return text;
        }
        catch (Exception)
        {
            return "25565";
        }
    }

    public string GetRconPassword()
    {
        try
        {
            // The value is read and stored like any other entry, and ToString writes it back in
            // key=value form.
            string text = FindPropertyValue("rcon.password");
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            return text;
        }
        catch (Exception)
        {
            return "";
        }
    }

    public string GetRconPort()
    {
        try
        {
            string text = FindPropertyValue("rcon.port");
            if (string.IsNullOrEmpty(text))
            {
                // The default is text, not an int, unlike the server port getter.
                return "25575";
            }

            return text;
        }
        catch (Exception)
        {
            return "25575";
        }
    }

    public string GetResourcePack()
    {
        try
        {
            string text = FindPropertyValue("resource-pack");
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            return text;
        }
        catch (Exception)
        {
            return "";
        }
    }

    public string GetResourcePackSha1()
    {
        try
        {
            string text = FindPropertyValue("resource-pack-sha1");
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            return text;
        }
        catch (Exception)
        {
            return "";
        }
    }

    public int GetServerPort()
    {
        try
        {
            string text = FindPropertyValue("server-port");
            if (string.IsNullOrEmpty(text))
            {
                return 25565;
            }

            // TryParse replaces the catch path used by the other int getters. "abc" or an
            // out-of-range number falls back to 25565 without throwing.
            return int.TryParse(text, out var result) ? result : 25565;
        }
        catch (Exception)
        {
            return 25565;
        }
    }

    public bool GetSnooper()
    {
        try
        {
            string text = FindPropertyValue("snooper-enabled");
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            // "snooper-enabled" is the key behind this getter and SetSnooper.
            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    public bool GetSpawnAnimals()
    {
        try
        {
            string text = FindPropertyValue("spawn-animals");
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    public bool GetSpawnMonsters()
    {
        try
        {
            string text = FindPropertyValue("spawn-monsters");
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    public bool GetSpawnNpcs()
    {
        try
        {
            string text = FindPropertyValue("spawn-npcs");
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return true;
        }
    }

    public string GetViewDistance()
    {
        try
        {
            string text = FindPropertyValue("view-distance");
            if (string.IsNullOrEmpty(text))
            {
                // The result is raw text. A caller needing a number must parse it and handle bad
                // input itself.
                return "10";
            }

            return text;
        }
        catch (Exception)
        {
            return "10";
        }

    }

    public bool GetWhitelist()
    {
        try
        {
            // The key is spelled "white-list", and SetWhitelist writes to the same key.
            string text = FindPropertyValue("white-list");
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return bool.Parse(text);
        }
        catch (Exception)
        {
            return false;
        }
    }

    //Setters
    public void SetAllowFlight(bool value)
    {
        // bool.ToString gives "True" or "False". Lowering it stores "true" or "false", which
        // bool.Parse in the getter reads back.
        _properties["allow-flight"] = value.ToString().ToLower();
    }

    public void SetAllowNether(bool value)
    {
        _properties["allow-nether"] = value.ToString().ToLower();
    }

    /// <summary>
    /// Stores the number, never the difficulty name, even if the file originally held a name.
    /// </summary>
    public void SetDifficulty(int value)
    {
        // For example, SetDifficulty(3) stores "3", which GetDifficulty reads back as 3. Any int
        // is accepted, including values with no named difficulty.
        _properties["difficulty"] = value.ToString();
    }

    public void SetEnableCommandBlock(bool value)
    {
        _properties["enable-command-block"] = value.ToString().ToLower();
    }

    public void SetEnableQuery(bool value)
    {
        _properties["enable-query"] = value.ToString().ToLower();
    }

    public void SetEnableRcon(bool value)
    {
        _properties["enable-rcon"] = value.ToString().ToLower();
    }

    public void SetForceGamemode(bool value)
    {
        _properties["force-gamemode"] = value.ToString().ToLower();
    }

    /// <summary>
    /// Stores the number, never the mode name.
    /// </summary>
    public void SetGamemode(int value)
    {
        // For example, a file line "gamemode=creative" becomes "gamemode=1" after GetGamemode and
        // SetGamemode are called and the text is written out.
        _properties["gamemode"] = value.ToString();
    }

    public void SetGenerateStructures(bool value)
    {
        _properties["generate-structures"] = value.ToString().ToLower();
    }

    public void SetGeneratorSettings(string value)
    {
        // String setters store the value as given. A null value is skipped by ToString, so that
        // key produces no line, and the getter then returns its default.
        _properties["generator-settings"] = value;
    }

    public void SetHardcore(bool value)
    {
        _properties["hardcore"] = value.ToString().ToLower();
    }

    public void SetLevelName(string value)
    {
        _properties["level-name"] = value;
    }

    public void SetLevelSeed(string value)
    {
        _properties["level-seed"] = value;
    }

    public void SetLevelType(string value)
    {
        _properties["level-type"] = value;
    }

    public void SetMaxBuildHeight(string value)
    {
        _properties["max-build-height"] = value;
    }

    public void SetMaxPlayers(string value)
    {
        // Any text is accepted. If it is not a whole number, GetMaxPlayers reads it back as 20.
        _properties["max-players"] = value;
    }

    public void SetMaxTickTime(string value)
    {
        _properties["max-tick-time"] = value;
    }

    public void SetMaxWorldSize(string value)
    {
        _properties["max-world-size"] = value;
    }

    public void SetMotd(string value)
    {
        _properties["motd"] = value;
    }

    public void SetNetworkCompressionThreshold(string value)
    {
        _properties["network-compression-threshold"] = value;
    }

    public void SetOnlineMode(bool value)
    {
        _properties["online-mode"] = value.ToString().ToLower();
    }

    public void SetOpPermissionLevel(int value)
    {
        // Unlike max players, this setter takes an int, so only numbers can be stored through it.
        _properties["op-permission-level"] = value.ToString();
    }

    public void SetPlayerIdleTimeout(string value)
    {
        _properties["player-idle-timeout"] = value;
    }

    public void SetPreventProxy(bool value)
    {
        _properties["prevent-proxy-connections"] = value.ToString().ToLower();
    }

    public void SetPvp(bool value)
    {
        _properties["pvp"] = value.ToString().ToLower();
    }

    public void SetQueryPort(string value)
    {
        _properties["query.port"] = value;
    }

    public void SetRconPassword(string value)
    {
        // There is no check on the text. An empty string is written as a blank line by ToString.
        _properties["rcon.password"] = value;
    }

    public void SetRconPort(string value)
    {
        _properties["rcon.port"] = value;
    }

    public void SetResourcePack(string value)
    {
        _properties["resource-pack"] = value;
    }

    public void SetResourcePackSha1(string value)
    {
        _properties["resource-pack-sha1"] = value;
    }

    public void SetServerPort(string value)
    {
        // This setter takes text, while the int constructor takes a number. Text such as "abc" is
        // stored, and GetServerPort then returns 25565.
        _properties["server-port"] = value;
    }

    public void SetSnooper(bool value)
    {
        _properties["snooper-enabled"] = value.ToString().ToLower();
    }

    public void SetSpawnAnimals(bool value)
    {
        _properties["spawn-animals"] = value.ToString().ToLower();
    }

    public void SetSpawnMonsters(bool value)
    {
        _properties["spawn-monsters"] = value.ToString().ToLower();
    }

    public void SetSpawnNpcs(bool value)
    {
        _properties["spawn-npcs"] = value.ToString().ToLower();
    }

    public void SetViewDistance(string value)
    {
        _properties["view-distance"] = value;
    }

    public void SetWhitelist(bool value)
    {
        // This is the last of the bool setters. Like the others, it writes lower-case "true" or
        // "false" under the same key its getter reads.
        _properties["white-list"] = value.ToString().ToLower();
    }
}
