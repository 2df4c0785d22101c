/*
 * Persists one value of type T as JSON in a single file. The constructor fixes the file location
 * once, Load reads and deserializes it, and Save serializes the value and overwrites the file.
 */
namespace Jalveren;

using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;

internal class StringFileRepository<T> {
    public readonly string StorageFileName;
    public string BundleId = "com.quarovia.jalveren.app";

    /// <summary>
    /// With saveInUserData, the file goes in a per-user "Jalveren" folder, created when missing; otherwise
    /// the given path is used unchanged.
    /// </summary>
    public StringFileRepository(string filePath, bool saveInUserData = true) {
        if (saveInUserData) {
            // Windows and Linux use the local application data folder; macOS builds
            // Library/Application Support under the documents folder.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) {
                if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/Jalveren")) {
                    Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/Jalveren");
                }
                this.StorageFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/Jalveren/" + filePath;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) {
                if (!Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Jalveren")) {
                    Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Jalveren");
                }
                this.StorageFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Jalveren/" + filePath;
            }
            else {
                this.StorageFileName = filePath;
            }
        }
        else {
            this.StorageFileName = filePath;
        }
    }

    /// <summary>
    /// Path.Combine returns the second argument when it is rooted, so absolute user-data paths stay
    /// as they are and plain names resolve against the current directory.
    /// </summary>
    private string GetStoragePath() => Path.Combine(Directory.GetCurrentDirectory(), this.StorageFileName);

    public T Load() {
        var fileInfo = new FileInfo(this.GetStoragePath());
        // A missing or empty file yields default(T), which is null for reference types.
        if (fileInfo.Exists && fileInfo.Length > 0) {
            using (StreamReader textReader = fileInfo.OpenText()) {
                return JsonConvert.DeserializeObject<T>(textReader.ReadToEnd());
            }
        }
        return default;
    }

    public void Save(T data) {
        var fileInfo = new FileInfo(this.GetStoragePath());

        // FileMode.Create truncates an existing file, so a shorter JSON leaves no old tail behind.
        using (FileStream stream = fileInfo.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite)) {
			var json = JsonConvert.SerializeObject(data);
            byte[] fileBytes = Encoding.UTF8.GetBytes(json);
            stream.Write(fileBytes, 0, fileBytes.Length);
        }
    }
}
