/*
 * Drives DalriNor.exe through DalriNorSession over its named pipe and checks each reply.
 * GetDevices answers with one JSON line, while UpdateFirmware streams log and progress lines that
 * end in a done line whose result field is itself a JSON string. Each test starts its own session
 * with the simulated device serials it needs, and reads the flashed image back from that device's
 * flash.bin. Bad commands get no pipe reply, so the last test reads their reports from the console
 * text that Exit returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.DalriNor
{
    [Collection("DalriNor")]
    public class DalriNorPipeTests
    {
        // Extended linear address 0x0800, then 4 bytes at 0x08000000 and 4 at 0x08000010.
        private const string Hex = ":020000040800F2\n:0400000001020304F2\n:04001000AABBCCDDDE\n:00000001FF\n";

        // Sends an UpdateFirmware line and gives every reply up to and including the done line.
        private static List<JObject> UpdateFirmware(DalriNorSession session, string usbIndex, string hex)
        {
            string path = Path.Combine(session.Root, "fw.hex");
            File.WriteAllText(path, hex);
            // The hex file sits inside the session's temp Root, so Dispose deletes it along with
            // the simulated devices.
            session.Write($"UpdateFirmware|{usbIndex}|{path}");
            var replies = new List<JObject>();
            string line;
            // The loop stops at the done line, or when ReadLine gives null because the pipe
            // closed. If DalriNor ends early, the list has no done line, and the assert in Result
            // catches that.
            while ((line = session.ReadLine()) != null)
            {
                replies.Add(JObject.Parse(line));
                if ((string)replies.Last()["type"] == "done")
                {
                    break;
                }
            }
            return replies;
        }

        // The done line's result, as the plugin reads it.
        private static JObject Result(List<JObject> replies)
        {
            Assert.Equal("done", (string)replies.Last()["type"]);
            // The done line carries its result as a JSON string, so it is parsed a second time to
            // reach success and message.
            return JObject.Parse((string)replies.Last()["result"]);
        }

        [Fact]
        public void GetDevices_WithoutDevices_GivesError()
        {
            using (var session = new DalriNorSession())
            {
                session.Write("GetDevices");
                var reply = JObject.Parse(session.ReadLine());
                Assert.Equal("No USB DFU available", (string)reply["error"]);
                Assert.Empty(reply["devices"]);
            }
        }

        [Fact]
        public void GetDevices_ListsEachDeviceInSerialOrder()
        {
            using (var session = new DalriNorSession("SN-B", "SN-A"))
            {
                session.Write("GetDevices");
                // The folders are created SN-B first, yet SN-A gets index 0: indexes follow the
                // sorted serials, not creation order, and they are sent as strings.
                var devices = (JArray)JObject.Parse(session.ReadLine())["devices"];
                Assert.Equal(new[] { "0", "1" }, devices.Select(d => (string)d["UsbIndex"]));
                Assert.Equal(new[] { "SN-A", "SN-B" }, devices.Select(d => (string)d["SerialNumber"]));
                Assert.All(devices, d => Assert.NotNull((string)d["DfuVersion"]));
            }
        }

        [Fact]
        public void UpdateFirmware_FlashesHexWithProgressThenDone()
        {
            using (var session = new DalriNorSession("SN1"))
            {
                var replies = UpdateFirmware(session, "0", Hex);
                Assert.Contains(replies, r => (string)r["type"] == "log" && (string)r["message"] == "File download complete");
                var last = replies.Last(r => (string)r["type"] == "progress");
                // The final progress line must reach 100 percent with current equal to total.
                Assert.Equal(100, (int)last["percent"]);
                Assert.Equal((int)last["total"], (int)last["current"]);
                Assert.True((bool)Result(replies)["success"]);
                byte[] flash = File.ReadAllBytes(session.Flash("SN1"));
                // The records place 01 02 03 04 at 0x08000000 and AA BB CC DD at 0x08000010, so
                // Skip(15) giving five bytes means the image is 20 bytes long. Offsets 4 to 15 lie
                // in the gap, and offset 15 must hold the 0xFF fill.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, flash.Take(4));
                Assert.Equal(new byte[] { 0xFF, 0xAA, 0xBB, 0xCC, 0xDD }, flash.Skip(15));
            }
        }

        [Fact]
        public void UpdateFirmware_UnknownUsbIndex_DeviceNotFound()
        {
            using (var session = new DalriNorSession("SN1"))
            {
                // The session has one device, which is index 0, so index 1 names none.
                var result = Result(UpdateFirmware(session, "1", Hex));
                Assert.False((bool)result["success"]);
                Assert.Equal("Device not found", (string)result["message"]);
            }
        }

        [Fact]
        public void UpdateFirmware_CorruptHex_TransferFailsAndFlashIsUntouched()
        {
            using (var session = new DalriNorSession("SN1"))
            {
                // Only the last data record's checksum changes, from DE to DF. Its bytes sum to
                // 0x322, and the two's complement of the low byte is DE, so DF is wrong. No
                // flash.bin appears even though the earlier records are valid.
                var result = Result(UpdateFirmware(session, "0", Hex.Replace("DDDE", "DDDF")));
                Assert.False((bool)result["success"]);
                Assert.Equal("Failed to transfer file to wheel", (string)result["message"]);
                Assert.False(File.Exists(session.Flash("SN1")));
            }
        }

        [Fact]
        public void BadCommands_AreReportedAndSessionGoesOnUntilExit()
        {
            using (var session = new DalriNorSession("SN1"))
            {
                session.Write("Flash");
                session.Write("UpdateFirmware|0");
                session.Write("GetDevices");
                // The first line read is already the GetDevices answer, so neither bad command
                // wrote anything to the pipe.
                Assert.Contains("SN1", session.ReadLine());
                string console = session.Exit();
                Assert.Contains("Received unknown command - Flash", console);
                Assert.Contains("Invalid UpdateFirmware command format: UpdateFirmware|0", console);
            }
        }
    }
}
