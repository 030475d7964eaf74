/*
 * Builds ReturnMessage replies, makes and confines paths under a folder in the user's profile,
 * counts nested widgets, reads the cloud URLs from configuration, and encrypts with AES-CBC in a
 * form that Decrypt reverses when it is given the same key string.
 */
using System.Security.Cryptography;
using System.Text;
using CyleRia.Models;

namespace CyleRia.Classes
{
    public static class Shared
    {
        /// <summary>
        /// Read by getCloudURL and getDRAVEZACloudURL, so it has to be assigned before either is
        /// called; otherwise the indexer call on null throws a NullReferenceException.
        /// </summary>
        public static IConfiguration configuration;

        public static ReturnMessage ReturnMessage(int status, string message)
        {
            return new ReturnMessage { status = status, message = message };
        }

        public static ReturnMessageWithCount ReturnMessageWithCount(int status, string message, int? count)
        {
            return new ReturnMessageWithCount { status = status, message = message, count = count };
        }

        public static string generateTempFolder()
        {
            // Each call makes a new folder named by a fresh GUID with a .tmp suffix, inside the
            // same folder that inSquirrelFolder accepts. CreateDirectory also creates any missing
            // parent folders.
            string tempFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel", Guid.NewGuid() + ".tmp");
            Directory.CreateDirectory(tempFolder);
            return tempFolder;
        }

        // The full path of a path into the server's own folder (~/GalsaRia/Squirrel); a path out of it is refused.
        public static string inSquirrelFolder(string path)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GalsaRia", "Squirrel");
            // GetFullPath folds '..' segments, and Path.Combine returns path unchanged when it is
            // rooted, so both '../x' and an absolute path elsewhere resolve outside the folder.
            string fullPath = Path.GetFullPath(Path.Combine(folder, path));
            // The separator is appended so that a sibling such as Squirrel2/x, and the folder
            // itself (an empty path), are refused as well.
            if (!fullPath.StartsWith(folder + Path.DirectorySeparatorChar))
            {
                throw new UnauthorizedAccessException(path + " is not in " + folder);
            }
            return fullPath;
        }

        // The number of widgets a container holds, those of its nested containers included.
        public static int TotalWidgetCount(ContainerItem container)
        {
            int count = 0;
            foreach (ContainerItem item in container.widgets.items.ToObject<List<ContainerItem>>())
            {
                // An item counts as one, plus everything nested in it when it has widgets. Two
                // items, one of which holds three, give 2 + 3 = 5. The top container itself must
                // have widgets.
                count += 1 + (item.widgets == null ? 0 : TotalWidgetCount(item));
            }
            return count;
        }

        public static string getCloudURL()
        {
            return configuration["CloudURL"];
        }

        public static string getDRAVEZACloudURL()
        {
            return configuration["DRAVEZACloudURL"];
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            // SHA-256 of the UTF-8 key gives the 32 bytes that AES-256 needs, so a key string of
            // any length works. The IV stays the random one made by Aes.Create.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }

        // AES with a key made from the string; the random IV stands before the cipher text.
        public static Task<string> EncryptAsync(string text, string key)
        {
            using Aes aes = CreateAes(key);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            // The result is Base64 of the 16-byte IV followed by the cipher text. The task is
            // already complete when it is returned, because the work runs synchronously.
            return Task.FromResult(Convert.ToBase64String(aes.IV.Concat(cipher).ToArray()));
        }

        public static string Decrypt(string text, string key)
        {
            using Aes aes = CreateAes(key);
            byte[] data = Convert.FromBase64String(text);
            // The first 16 bytes are read as the IV and the rest as cipher text. Data shorter than
            // 16 bytes throws, and the key string must be the one that EncryptAsync was given.
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
    }
}
