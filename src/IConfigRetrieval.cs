using System;

namespace soldera.largebatchmanage.common
{
    /// <summary>
    /// The handle that ConfigRetrieval writes what it reads from the settings center into.
    /// </summary>
    public interface IConfigRetrieval
    {
        bool SetAppSettingString(string appstrkey, Tuple<string, string> appstrkeyValue);

        bool SetConnectionString(string connectionName, Tuple<string, string> connectionValue);
    }
}
