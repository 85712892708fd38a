/*
 * Holds optional server details read from JSON: an instance name, a production flag and a database
 * name.
 */
using Tools;

namespace WelriTra.Data
{
    public class ServerStatus
    {
        #region Properties

        [JsonSerializableOptional]
        public string InstanceName { get; private set; }

        [JsonSerializableOptional]
        public bool IsProduction { get; private set; }

        [JsonSerializableOptional]
        public string Database { get; private set; }

        #endregion Properties
    }
}
