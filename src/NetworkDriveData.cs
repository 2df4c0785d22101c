/*
 * Holds the connection details for one network drive: type, address, login, password, folder,
 * name, path and auth token, with a parameterless constructor so properties are filled one by one.
 */
using System;
using System.Text.Json.Serialization;

namespace Jalveren
{
    public class NetworkDriveData
    {
        public NetworkDriveDataType Type { get; set; }
        public string NetworkDriveAddress { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Folder { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string AuthToken { get; set; }
        public NetworkDriveData()
        {
        }
    }
}
