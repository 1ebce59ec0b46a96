/*
 * Exercises key-card encoding at check-in against a fake encoder on a loopback TCP listener, with
 * one seeded booking, reservation 3 in Room 204. StartEncoder points SdlCache at the listener.
 * Each test then calls CheckInGuest and checks what arrived, how the replies end the check-in, and
 * the booking's KeyCardCreated flag. A frame is 0x02, ASCII fields joined by '|', 0x03, then a
 * check byte: the XOR of every byte after 0x02 up to and including 0x03.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BelsaTro;
using Microsoft.Win32;
using SdlBase;
using SdlBase.SemperWCF;
using Xunit;

namespace Tests
{
    public class KeyCardTests
    {
        /// <summary>
        /// The arrival on 5 March with ETA 14:00 and the departure on 8 March with ETD 10:00 are
        /// expected in the encode frame as 1400240305 and 1000240308.
        /// </summary>
        private static readonly string[] Booking =
        {
            "INSERT INTO SdlProducts (ProductID, Name) VALUES (4, 'Room 204')",
            "INSERT INTO SdReservations (ReservationID, ProductID, DateArrival, DateDepart, ETA, ETD) VALUES (3, 4, '2024-03-05 00:00:00', '2024-03-08 00:00:00', '14:00', '10:00')",
        };

        // The frames an encoder on pListener gets in one connection, answered "6" and then "0".
        private static async Task<List<byte[]>> Encoder(TcpListener pListener)
        {
            List<byte[]> frames = new List<byte[]>();
            using (TcpClient client = await pListener.AcceptTcpClientAsync())
            using (NetworkStream stream = client.GetStream())
            {
                stream.ReadTimeout = 10000;
                foreach (string reply in new[] { "6", "0" })
                {
                    List<byte> frame = new List<byte>();
                    // A frame ends one byte after 0x03, on the check byte, so reading stops once
                    // the byte before last is 0x03.
                    while (frame.Count < 2 || frame[frame.Count - 2] != 0x03)
                        frame.Add(checked((byte)stream.ReadByte()));
                    frames.Add(frame.ToArray());
                    stream.Write(Encoding.ASCII.GetBytes(reply), 0, reply.Length);
                }
            }
            return frames;
        }

        private static TcpListener StartEncoder()
        {
            // Port 0 lets the system pick a free port, and LocalEndpoint reports the one chosen.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            SdlCache.Interfaces.KeyCardHostName = "127.0.0.1";
            SdlCache.Interfaces.KeyCardPortNumber = ((IPEndPoint)listener.LocalEndpoint).Port;
            return listener;
        }

        [Fact]
        public void CheckInEncodesTheCardAndMarksTheBooking()
        {
            TestDatabase.Create(Booking);
            SdlCache.ActiveVenueID = 9001;
            SdlCache.ActiveUser = new SdlUser { Firstname = "Front", Lastname = "Desk" };
            // The key name carries the ActiveVenueID 9001 set above, and its SaltoCardID 7 is
            // expected as the second field of the encode frame.
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Semper\\LO9001").SetValue("SaltoCardID", "7");
            TcpListener listener = StartEncoder();
            try
            {
                Task<List<byte[]>> encoder = Encoder(listener);
                SolberexSaltoCardInterface.CheckInGuest(3, new SdlVenueInfo());
                Assert.True(encoder.Wait(10000));
                List<byte[]> frames = encoder.Result;

                // The INFO check byte is 0x49 ^ 0x4E ^ 0x46 ^ 0x4F ^ 0x03 = 0x0D.
                Assert.Equal(new byte[] { 0x02 }.Concat(Encoding.ASCII.GetBytes("INFO")).Concat(new byte[] { 0x03, 0x0D }), frames[0]);
                byte[] frame = frames[1];
                Assert.Equal(0x02, frame[0]);
                Assert.Equal(0x03, frame[frame.Length - 2]);
                Assert.Equal(frame.Skip(1).Take(frame.Length - 2).Aggregate((byte)0, (x, b) => (byte)(x ^ b)), frame[frame.Length - 1]);
                // Empty fields keep their separators, and the operator appears as "Front Desk"
                // from ActiveUser.
                Assert.Equal("CN|7|E|Room 204||||||1400240305|1000240308|Front Desk||||0|", Encoding.ASCII.GetString(frame, 1, frame.Length - 3));
                Assert.True(SdlDB.DBServer.LoadReservation1(3).KeyCardCreated);
            }
            finally
            {
                listener.Stop();
                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Semper\\LO9001");
            }
        }

        [Fact]
        public void BusyEncoderEndsCheckInWithAMessageAndNoCard()
        {
            TestDatabase.Create(Booking);
            TcpListener listener = StartEncoder();
            try
            {
                // An encoder that answers every frame with its busy code.
                Task<int> encoder = Task.Run(() =>
                {
                    int frames = 0;
                    byte[] buffer = new byte[1024];
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                        while (stream.Read(buffer, 0, buffer.Length) > 0)
                        {
                            // Each Read counts as one frame, so the expected 3 holds only while
                            // every frame arrives in a single read.
                            frames++;
                            stream.Write(Encoding.ASCII.GetBytes("OV"), 0, 2);
                        }
                    return frames;
                });
                // When the encoder is busy, CheckInGuest waits on a message window, so it runs on
                // its own thread. IsBackground keeps a stuck thread from holding the process open.
                Thread checkIn = new Thread(() => SolberexSaltoCardInterface.CheckInGuest(3, new SdlVenueInfo())) { IsBackground = true };
                checkIn.Start();
                Form message = null;
                // Polls up to 100 times at 100 ms, about ten seconds, for a "Semper" window whose
                // handle exists, which Invoke below needs.
                for (int i = 0; i < 100 && message == null; i++)
                {
                    Thread.Sleep(100);
                    message = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Semper" && f.IsHandleCreated);
                }
                Assert.NotNull(message);
                // Closing the window on its own thread lets CheckInGuest return.
                message.Invoke((Action)message.Close);

                Assert.True(checkIn.Join(10000));
                Assert.True(encoder.Wait(10000));
                Assert.Equal(3, encoder.Result);
                Assert.False(SdlDB.DBServer.LoadReservation1(3).KeyCardCreated);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void NoBookingSendsNothing()
        {
            TestDatabase.Create(Booking);
            TcpListener listener = StartEncoder();
            try
            {
                // Reservation 0, and 99, which has no booking, should both return without
                // connecting.
                SolberexSaltoCardInterface.CheckInGuest(0, new SdlVenueInfo());
                SolberexSaltoCardInterface.CheckInGuest(99, new SdlVenueInfo());

                Assert.False(listener.Pending());
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
