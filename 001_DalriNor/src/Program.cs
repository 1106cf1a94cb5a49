/*
 * Runs a named-pipe server called "DalriNorPipe" that reads newline-terminated text commands and
 * answers them through one CubeProgrammerDeviceManager created at startup. "GetDevices" replies
 * with the device JSON. "UpdateFirmware|usbIndex|filePath" streams progress lines and then a final
 * "done" line. "Exit" ends the session. IO and other exceptions are caught and printed instead of
 * ending the process.
 */
using System;
using System.IO.Pipes;
using System.IO;
using Newtonsoft.Json;
using System.Threading;

namespace DalriNor
{
    class Program
    {
        static void Main(string[] args)
        {
            CubeProgrammerDeviceManager cubeProgrammerDeviceManager = new CubeProgrammerDeviceManager();

            bool loop = true;
            Console.WriteLine("Welcome to DalriNor.");
            while (loop)
            {
                loop = false;

                try
                {
                    using (var pipe = new NamedPipeServerStream("DalriNorPipe", PipeDirection.InOut))
                    {
                        pipe.WaitForConnection();

                        using (var reader = new StreamReader(pipe))
                        using (var writer = new StreamWriter(pipe) { AutoFlush = true })
                        {
                            string ReceivedText;
                            // ReadLine returns null when the client closes its end, which ends the
                            // session just as "Exit" does.
                            while ((ReceivedText = reader.ReadLine()) != null)
                            {
                                Console.WriteLine("Recieved input '" + ReceivedText + '\'');
                                if (ReceivedText == "GetDevices")
                                {
                                    string result = cubeProgrammerDeviceManager.GetDevices();
                                    writer.WriteLine(result);
                                }
                                else if (ReceivedText.StartsWith("UpdateFirmware"))
                                {
                                    // Exactly three parts are required. For example,
                                    // "UpdateFirmware|0|fw.bin" gives usbIndex "0" and filePath
                                    // "fw.bin". A missing part, or a path containing '|', gives
                                    // another count; that case is only printed and the client gets
                                    // no reply.
                                    string[] commandParts = ReceivedText.Split(new[] { '|' });

                                    if (commandParts.Length == 3) 
                                    {
                                        string usbIndex = commandParts[1];
                                        string filePath = commandParts[2];
                                        // The same writer is passed in, so the update's log and
                                        // progress lines reach the client before the "done" line.
                                        string result = cubeProgrammerDeviceManager.UpdateFirmware(usbIndex, filePath, writer);
                                        Console.WriteLine("UpdateFirmware returned " + result);
                                        // The result is already a JSON string, so it is embedded
                                        // as an escaped string value, and the client must parse it
                                        // a second time.
                                        writer.WriteLine(JsonConvert.SerializeObject(new { type = "done", result = result }));
                                    }
                                    else
                                    {
                                        Console.WriteLine("Invalid UpdateFirmware command format: " + ReceivedText);
                                    }
                                }
                                else if (ReceivedText == "Exit")
                                {
                                    Console.WriteLine("Bye!");
                                    // Leaving the read loop disposes the reader, the writer and
                                    // the pipe through the using blocks.
                                    break;
                                }
                                else
                                {
                                    Console.WriteLine("Received unknown command - " + ReceivedText);
                                }
                            }
                        }
                    }
                }
                catch (IOException e)
                {
                    Console.WriteLine("An IO exception occurred: " + e.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("An unexpected exception occurred: " + e.Message);
                }

                Thread.Sleep(500);
            }
        }
    }
}
