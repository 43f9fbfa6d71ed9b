/*
 * Reads the bridge configuration from a JSON file into a BridgeConfig. When the file is absent,
 * unreadable, malformed or deserialises to nothing, it logs an error and returns null, so callers
 * must check the result for null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Zenvatix.SimplSharpPro.CrestronHomeBridge.Configuration;

namespace Zenvatix.SimplSharpPro.CrestronHomeBridge
{
    internal static class ConfigLoader
    {
        public static BridgeConfig LoadBridgeConfig(string path, ILogger logger)
        {
            // First check the config file exists
            if (!File.Exists(path))
            {
                logger.Log(LogSeverity.Error, "Config file not found.");
                return null;
            }

            // Next read the config file
            try
            {
                string json = File.ReadToEnd(path, Encoding.UTF8);
                BridgeConfig config;

                // StringEnumConverter lets enum settings in the file be written as their names
                // rather than only as numbers.
                config = JsonConvert.DeserializeObject<BridgeConfig>(json, new JsonSerializerSettings { Converters = new List<JsonConverter> { new StringEnumConverter() } });

                // Input such as the literal null deserialises to null without throwing, so that
                // case is checked here rather than being reached by the catch block.
                if (config == null)
                {
                    logger.Log(LogSeverity.Error, "Config Error: The config file deserialisation failed.");
                    return null;
                }

                return config;

            }
            catch (Exception e)
            {
                logger.Log(LogSeverity.Error, "Config file is malformed: " + e.Message);
            }
            return null;
        }
    }
}
