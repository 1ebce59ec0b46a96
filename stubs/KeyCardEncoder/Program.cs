// Stand-in for the key-card encoder (a device on the network): a TCP server on 127.0.0.1 that
// reads frames (start byte 0x02, fields joined by '|', end byte 0x03, then the XOR of the
// fields' bytes and the end byte), prints each frame's fields, and answers "6" to INFO, "0" to a
// well-formed encode (CN) frame and "ES" to anything else. No card is written.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Stubs.KeyCardEncoder
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 7000;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Key-card encoder stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    List<byte> frame;
                    while ((frame = ReadFrame(stream)) != null)
                    {
                        byte[] reply = Encoding.ASCII.GetBytes(Answer(frame));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
        }

        // One frame: the bytes up to the end byte 0x03 and the check byte after it; null when the
        // peer has closed.
        private static List<byte> ReadFrame(NetworkStream pStream)
        {
            List<byte> frame = new List<byte>();
            int b;
            while ((b = pStream.ReadByte()) >= 0)
            {
                frame.Add((byte)b);
                if (frame.Count >= 2 && frame[frame.Count - 2] == 0x03)
                    return frame;
            }
            return null;
        }

        private static string Answer(List<byte> pFrame)
        {
            byte check = 0;
            for (int i = 1; i < pFrame.Count - 1; i++)
                check ^= pFrame[i];
            if (pFrame[0] != 0x02 || check != pFrame[pFrame.Count - 1])
            {
                Console.WriteLine("bad frame: " + BitConverter.ToString(pFrame.ToArray()));
                return "ES";
            }
            string[] fields = Encoding.ASCII.GetString(pFrame.ToArray(), 1, pFrame.Count - 3).Split('|');
            for (int i = 0; i < fields.Length; i++)
                Console.WriteLine("  field " + i + ": " + fields[i]);
            Console.WriteLine();
            return fields[0] == "INFO" ? "6" : fields[0] == "CN" ? "0" : "ES";
        }
    }
}
