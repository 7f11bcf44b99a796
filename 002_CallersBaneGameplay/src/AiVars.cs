/*
 * Process-wide AI switches held in static fields, read through UseExperimentalAi and
 * LoggingEnabled and overwritten by LoadVars from a JSON array of key/value objects.
 */
using System.Collections.Generic;
using System.Globalization;

namespace CallersBane.Gameplay
{
    public static class AiVars
    {
        public static int ExperimentalAi = 1;
        public static bool LoggingEnabledValue = true;

        public static int UseExperimentalAi()
        {
            return ExperimentalAi;
        }

        public static bool LoggingEnabled()
        {
            return LoggingEnabledValue;
        }

        public static void LoadVars(string varsJson)
        {

            // Each entry needs both "key" and "value" present; only string values for the two
            // known keys are applied, later entries win, and a non-integer experimental value
            // makes int.Parse throw.
            foreach (Dictionary<string, object> ele in (List<object>) Json.Parse(varsJson))
            {
                string key = (string) ele["key"];
                string value = ele["value"] as string;
                if (key == "ai_use_experimental" && value != null)
                {
                    ExperimentalAi = int.Parse(value.Trim(), CultureInfo.InvariantCulture);
                } else if (key == "logging_enabled" && value != null)
                {
                    // Case and surrounding spaces are ignored; any other text turns logging off.
                    LoggingEnabledValue = value.Trim().ToLowerInvariant() == "true";
                }
            }
        }
    }
}
