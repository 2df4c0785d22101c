/*
 * Keeps an MSAL token cache in a file so OneDrive sign-ins carry over between runs.
 * EnableSerialization hooks the cache. Before each access, the file is merged in if it exists.
 * After an access that changed the cache, the whole cache is written back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Identity.Client;

namespace Jalveren {
    public class GraphTokenCache
    {
		/// <summary>
		/// Gives an empty string on platforms other than Windows, Linux and macOS.
		/// </summary>
		public static string GetPath()
        {
			string filePath = "";

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				filePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Jalveren/" + "OneDriveCache.txt";
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Library/Application Support/Jalveren/OneDriveCache.txt";
			}

			return filePath;
        }

        public static void EnableSerialization(ITokenCache cache)
        {
            cache.SetBeforeAccess(new TokenCacheCallback(BeforeAccessNotification));
            cache.SetAfterAccess(new TokenCacheCallback(AfterAccessNotification));
        }

        private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
           var path = GetPath();

           if (File.Exists(path))
            {
                byte[] data = File.ReadAllBytes(path);
				// Passing false merges the file into the in-memory cache instead of replacing it.
				args.TokenCache.DeserializeMsalV3(data, shouldClearExistingCache: false);
            }
        }

        private static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            if (args.HasStateChanged)
            {
                byte[] data = args.TokenCache.SerializeMsalV3();
                File.WriteAllBytes(GetPath(), data);
            }
        }
    }
}
