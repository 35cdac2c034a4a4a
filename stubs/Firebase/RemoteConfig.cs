// Stand-in for the Firebase Remote Config SDK: the server's key/values are a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        readonly string text;

        internal ConfigValue(string text)
        {
            this.text = text;
        }

        public string StringValue
        {
            get { return text ?? ""; }
        }

        public long LongValue
        {
            get
            {
                long l;
                return long.TryParse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : (long)DoubleValue;
            }
        }

        public double DoubleValue
        {
            get
            {
                double d;
                return double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public bool BooleanValue
        {
            get
            {
                switch (StringValue.ToLowerInvariant())
                {
                    case "1":
                    case "true":
                    case "t":
                    case "yes":
                    case "y":
                    case "on":
                        return true;
                    default:
                        return false;
                }
            }
        }
    }

    public class FirebaseRemoteConfig
    {
        static FirebaseRemoteConfig instance;

        public static FirebaseRemoteConfig DefaultInstance
        {
            get
            {
                if (instance == null)
                    instance = new FirebaseRemoteConfig();
                return instance;
            }
        }

        public IDictionary<string, ConfigValue> AllValues { get; private set; } = new Dictionary<string, ConfigValue>();

        public async Task<bool> FetchAndActivateAsync()
        {
            string path = Environment.GetEnvironmentVariable("GAME_REMOTE_CONFIG");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "stubs", "remote-config.json");
            if (!File.Exists(path))
                return false;
            Dictionary<string, ConfigValue> values = new Dictionary<string, ConfigValue>();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    if (p.Value.ValueKind != JsonValueKind.Null)
                        values[p.Name] = new ConfigValue(p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText());
                }
            }
            AllValues = values;
            // True on every successful read, even when the values are unchanged, while the SDK
            // gives false when the fetched values were already active.
            return true;
        }
    }
}
