/*
 * Calls the shared utility helpers directly with fixed inputs and compares exact outputs. Tests
 * that create a temp file, registry keys or a folder delete them in finally blocks. Registry keys,
 * pipes and folders get Guid-suffixed names so that runs don't collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Net.Mail;
using System.Threading;
using Microsoft.Win32;
using VelreLia.Shared.Collections;
using VelreLia.Shared.Core;
using VelreLia.Shared.IO.Pipes;
using Xunit;

namespace VelreLia.Shared.Tests
{
    public class SharedCoreTests
    {
        [Fact]
        public void ConvertStringHashesEncodesAndFormats()
        {
            var convert = ConvertString.Instance;
            // ToSHA256 returns the digest as 64 lowercase hex characters.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", convert.ToSHA256("abc"));

            string encoded = convert.EncodeTo64UTF8("Zürich");
            Assert.Equal("Zürich", convert.DecodeFrom64(encoded));
            // The Content-Disposition variant drops the umlaut, so "Zürich" becomes "Zurich".
            Assert.Equal("Zurich", convert.DecodeFrom64ForContentDisposition(encoded));
            Assert.True(convert.IsBase64String(encoded));
            Assert.False(convert.IsBase64String("not base64!"));

            // Zero is written without a space. 1536 bytes are 1536 / 1024 = 1.5 KB, formatted with
            // the current culture's decimal separator, hence the ToString() call.
            Assert.Equal("0B", ConvertString.CalcHumanFileSize(0));
            Assert.Equal((1.5).ToString() + " KB", ConvertString.CalcHumanFileSize(1536));
            // Negative sizes keep their sign: -2097152 bytes give -2 MB.
            Assert.Equal((-2.0).ToString() + " MB", ConvertString.CalcHumanFileSize(-2 * 1024 * 1024));
        }

        [Fact]
        public void Base32EncodingRoundTrips()
        {
            var base32 = new Base32Encoding();
            Assert.Equal("P3", base32.ToBase32String(new byte[] { 0xFF }));
            byte[] bytes = { 1, 2, 3, 250, 251 };
            // Five bytes are 40 bits, which is exactly eight 5-bit Base32 characters.
            Assert.Equal(bytes, base32.FromBase32String(base32.ToBase32String(bytes)));
            // Decoding ignores case.
            Assert.Equal(bytes, base32.FromBase32String(base32.ToBase32String(bytes).ToLower()));
        }

        [Fact]
        public void EmailHasherIgnoresCaseAndSpaces()
        {
            string hash = EmailHasher.Hash(new MailAddress("Anna.Muster@Example.COM"));
            // The hash is ToSHA256 of the lowercased address.
            Assert.Equal(ConvertString.Instance.ToSHA256("anna.muster@example.com"), hash);
            // Leading and trailing spaces give the same hash.
            Assert.Equal(hash, EmailHasher.Hash(new MailAddress(" anna.muster@example.com ")));
        }

        [Fact]
        public void PhoneNrUtilFormatsValidatesMasksAndHashes()
        {
            // Format removes the spaces. A number with no leading + and no region is rejected with
            // an ArgumentException.
            Assert.Equal("+41441234567", PhoneNrUtil.Format("+41 44 123 45 67"));
            Assert.Throws<ArgumentException>(() => PhoneNrUtil.Format("044 123 45 67"));
            Assert.Equal("+41", PhoneNrUtil.ExtractCountryCode("+41 44 123 45 67"));
            // Text with no number yields an empty code, not null.
            Assert.Equal("", PhoneNrUtil.ExtractCountryCode("no number"));

            Assert.True(PhoneNrUtil.IsValidPhoneNumber("+41 44 123 45 67"));
            // Given the region "ch", the national form with a leading 0 is valid; without the
            // region it is not.
            Assert.True(PhoneNrUtil.IsValidPhoneNumber("044 123 45 67", "ch"));
            // Too few digits fail validation.
            Assert.False(PhoneNrUtil.IsValidPhoneNumber("+41 44 123"));
            Assert.False(PhoneNrUtil.IsValidPhoneNumber("044 123 45 67"));

            // Mask keeps the first 3 and the last 2 characters and replaces the rest with stars.
            Assert.Equal("+41***********67", PhoneNrUtil.Mask("+41441234567", 3, 2));
            // The spaced and compact forms of the same number hash alike.
            Assert.Equal(PhoneNrUtil.Hash("+41441234567"), PhoneNrUtil.Hash("+41 44 123 45 67"));

            Dictionary<string, int> codes = PhoneNrUtil.GetCountryCodes();
            // The table is keyed by region, so regions that share a calling code, such as US and
            // CA with 1, appear as separate entries.
            Assert.Equal(41, codes["CH"]);
            Assert.Equal(1, codes["US"]);
            Assert.Equal(1, codes["CA"]);
        }

        [Fact]
        public void DictionarySerializersRoundTripThroughFiles()
        {
            // One temp file is reused, and each Flush overwrites it before the matching Load.
            string path = Path.GetTempFileName();
            try
            {
                var dict = new Dictionary<string, string> { { "first", "1" }, { "second", "two" } };

                // Flush reports success by returning true.
                Assert.True(new JsonDictionarySerializer<string, string>().Flush(dict, path));
                Assert.Equal(dict, new JsonDictionarySerializer<string, string>().Load(path));

                Assert.True(XMLStringDictionarySerializer.Instance.Flush(dict, path));
                Assert.Equal(dict, XMLStringDictionarySerializer.Instance.Load(path));

                // The serializer takes two conversion functions, here identity and int.Parse, so
                // values come back as int.
                var numbers = new XMLDictionarySerializer<string, int>(k => k, int.Parse);
                Assert.True(numbers.Flush(new Dictionary<string, int> { { "a", 7 } }, path));
                Assert.Equal(7, numbers.Load(path)["a"]);

                // A key that is no XML name can't be written; the JSON one can't write to a folder.
                Assert.False(XMLStringDictionarySerializer.Instance.Flush(new Dictionary<string, string> { { "1 bad", "x" } }, path));
                // Failure comes back as false rather than as an exception.
                Assert.False(new JsonDictionarySerializer<string, string>().Flush(dict, Path.GetTempPath()));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RegistryHelperPrefersTheCurrentUserValue()
        {
            // The Guid suffix keeps the key unique per run.
            string subKey = @"Software\VelreLiaTest" + Guid.NewGuid().ToString("N");
            try
            {
                // Both hives use the Registry32 view, matching the helper below; writing under
                // LocalMachine needs administrator rights on Windows.
                using (var lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(subKey))
                {
                    lm.SetValue("ApiUrl", "http://machine/");
                    lm.SetValue("Count", "5");
                }
                using (var cu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).CreateSubKey(subKey))
                    cu.SetValue("ApiUrl", "http://user/");

                var helper = new RegistryHelper(RegistryView.Registry32, subKey);
                // The CurrentUser value wins over the LocalMachine one.
                Assert.Equal("http://user/", helper.ReadKey("ApiUrl", string.Empty));
                // Only LocalMachine has Count, and its string "5" is converted to the default's
                // type, int.
                Assert.Equal(5, helper.ReadKey("Count", 0));
                Assert.Equal(3, helper.ReadKey("Missing", 3));
                Assert.Equal(9, helper.ReadKey("ApiUrl", 9));
            }
            finally
            {
                // Passing false lets the delete succeed even if the key was never created.
                RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32).DeleteSubKeyTree(subKey, false);
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKeyTree(subKey, false);
            }
        }

        [Fact]
        public void PipeServerDeliversTheClientsLine()
        {
            string pipeName = "VelreLiaTest" + Guid.NewGuid().ToString("N");
            var server = new PipeServer(pipeName);
            string received = null;
            var arrived = new ManualResetEventSlim();
            // The handler is attached before Start, so the first message can't arrive unobserved.
            server.PipeServerMessageReceived += (sender, e) => { received = e.PipeMessage.Message; arrived.Set(); };
            server.Start();

            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                client.Connect(5000);
                // Disposing the writer flushes the line and closes the pipe.
                using (var writer = new StreamWriter(client))
                    writer.WriteLine("0x01");
            }

            Assert.True(arrived.Wait(5000));
            Assert.Equal("0x01", received);
            // Once the loop waits for the next client, Stop ends the wait.
            Thread.Sleep(1000);
            // Stop runs on a task so that a hang fails the Wait after 10 seconds instead of
            // blocking the test run.
            Assert.True(System.Threading.Tasks.Task.Run(server.Stop).Wait(10000));
        }

        [Fact]
        public void CurrentUserSecurityChoosesAWritableConfiguredFolder()
        {
            string configured = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(configured);
            try
            {
                // An existing folder the user can write to gives true, and a folder that doesn't
                // exist gives false.
                Assert.True(CurrentUserSecurity.Instance.HasAccess(new DirectoryInfo(configured), System.Security.AccessControl.FileSystemRights.Write));
                Assert.False(CurrentUserSecurity.Instance.HasAccess(new DirectoryInfo(configured + "-none"), System.Security.AccessControl.FileSystemRights.Write));
                // A writable configured folder is chosen as the cache folder.
                Assert.Equal(configured, CurrentUserSecurity.Instance.SelectCacheFolder(configured, "fallback"));
                // An empty configured path falls back to the second argument.
                Assert.Equal("fallback", CurrentUserSecurity.Instance.SelectCacheFolder("", "fallback"));
            }
            finally
            {
                // Deletes the created folder recursively.
                Directory.Delete(configured, true);
            }
        }
    }
}
