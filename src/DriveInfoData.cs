using System.IO;

namespace Jalveren
{
    /// <summary>
    /// A drive, folder or account that can be scanned. Local drives are built by initializer and so
    /// keep the LocalDrive default; network and cloud drives carry the stored NetworkDriveData.
    /// </summary>
    public class DriveInfoData
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public DriveInfo DriveInfo { get; set; }
        public long TotalSize { get; set; }
        public long TotalFreeSize { get; set; }
        public long TotalBusySize { get; set; }
        public DriveSystem DriveSystem { get; set; }
        public DriveInfoType DriveInfoType { get; set; } = DriveInfoType.LocalDrive;
        public NetworkDriveData NetworkDriveInfo { get; set; }

        public DriveInfoData()
        {
        }

        public DriveInfoData(string name, string path, NetworkDriveData networkDriveInfo, DriveInfoType driveInfoType)
        {
            Name = name;
            Path = path;
            NetworkDriveInfo = networkDriveInfo;
            DriveInfoType = driveInfoType;
        }
    }
}
