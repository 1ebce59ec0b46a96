/*
 * Encodes a guest key card for a reservation by talking to a card encoder service over TCP.
 * CheckInGuest loads the reservation and refuses it if a card was already made. It then builds a
 * pipe-separated STX…ETX message from the registry card ID, the stay times and the active user's
 * name, and hands it to sendDataToSocket. That method opens one connection, sends an INFO query
 * until the reply is "6", then sends the message and returns the reply code; convertDataToBytes
 * turns each text message into a frame with control bytes and an XOR check byte. CheckInGuest maps
 * the reply code to text and, only on "0", marks the reservation's card as created in the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using Microsoft.Win32;
using SdlBase.SemperWCF;
using System.Windows.Forms;
using SdlBase;


namespace BelsaTro
{
    public class SolberexSaltoCardInterface
    {
        /// <summary>
        /// Does nothing for a non-positive ID or for a reservation that fails to load. It runs on
        /// the caller's thread, so the message boxes and the socket waits block it. pVenue is only
        /// passed on to sendDataToSocket.
        /// </summary>
        public static void CheckInGuest(int reservationID, SdlVenueInfo pVenue)
        {
            if (reservationID <= 0)
            {
                return;
            }
            // "X" is kept if sending throws, so the switch shows the exception's message.
            string replyCode = "X";
            string text = "";
            string data = "";
            SdhReservation sdhReservation = SdlDB.DBServer.LoadReservation1(reservationID);
            if (sdhReservation == null || sdhReservation.ReservationID <= 0)
            {
                return;
            }
            // This flag is the only guard against a second card. It is set only after a "0" reply
            // further down, so a failed attempt can be retried.
            if (sdhReservation.KeyCardCreated)
            {
                MessageBox.Show("Re-cut of key cards not permitted.", "Semper", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            List<string> list = new List<string>();
            list.Add("STX");
            list.Add("CN");
            list.Add(loadSaltoCardID());
            list.Add("E");
            list.Add(SdlCache.GetProductName(sdhReservation.ProductID));
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("");
            // Times lose their colon and are followed by the date as two-digit year, month and
            // day, so an ETA of "14:30" starts this field with "1430".
            list.Add(sdhReservation.ETA.Replace(":", "") + sdhReservation.DateArrival.ToString("yyMMdd"));
            list.Add(sdhReservation.ETD.Replace(":", "") + sdhReservation.DateDeparture.ToString("yyMMdd"));
            SdlUser activeUser = SdlCache.ActiveUser;
            if (activeUser != null)
            {
                list.Add(activeUser.Firstname + " " + activeUser.Lastname);
            }
            else
            {
                list.Add("");
            }
            list.Add("");
            list.Add("");
            list.Add("");
            list.Add("0");
            list.Add("");
            list.Add("ETX");
            // Joins the fields with "|" and no trailing separator, giving "STX|CN|...|ETX".
            // convertDataToBytes later replaces the STX and ETX words with control bytes.
            for (int i = 0; i < list.Count; i++)
            {
                data += list[i];
                if (i + 1 != list.Count)
                {
                    data += "|";
                }
            }
            try
            {
                replyCode = sendDataToSocket(data, pVenue);
            }
            catch (Exception ex)
            {
                text = ex.Message;
                if (ex.InnerException != null)
                {
                    text = text + "\n\n" + ex.InnerException.Message;
                }
            }
            // sendDataToSocket catches its own failures and returns "X". An empty or unaccepted
            // reply also lands in default. In those cases text is still empty, so the generic
            // message is shown. Only an exception thrown outside its try, such as from the Socket
            // constructor, leaves an exception message in text.
            switch (replyCode)
            {
                case "0":
                    text = "Completed Successfully.";
                    break;
                case "ES":
                    text = "Syntax Error - The received message from Semper is not correct.";
                    break;
                case "NC":
                    text = "No Communication - The specified encoder might be switched off or disconnected.";
                    break;
                case "NF":
                    text = "No Files - Database file in the PC interface is damaged, corrupted or not found.";
                    break;
                case "OV":
                    text = "Overflow - The encoder is still busy executing a previous task and cannot accept a new one.";
                    break;
                case "EP":
                    text = "Card Error - Card not found or wrongly inserted in the encoder.";
                    break;
                case "EF":
                    text = "Format Error - The card has been encoded by another system or may be damaged.";
                    break;
                case "TD":
                    text = "Unknown Room - The room specified does not exist.";
                    break;
                case "ED":
                    text = "Timeout Error - The encoder has been waiting too long for a card to be inserted. Operation cancelled.";
                    break;
                case "EA":
                    text = "Card Copy Error - Room is already checked out.";
                    break;
                case "OS":
                    text = "Command Error - The requested room is out of service.";
                    break;
                case "EO":
                    text = "Command Error - The requested guest card is being encoded by another station.";
                    break;
                case "EV":
                    text = "Card Type Error - This is a staff card and cannot receive guest commands.";
                    break;
                case "ER":
                    text = "General Error - Request and response was successful, but something else went wrong.";
                    break;
                default:
                    if (text == "")
                    {
                        text = "An unknown error occurred. Please try again.";
                    }
                    break;
            }
            // Only "0" sets KeyCardCreated. Any other code leaves the flag false and shows the
            // mapped or caught text.
            if (replyCode == "0")
            {
                string sql = "UPDATE SdReservations SET KeyCardCreated=" + SdlDB.SQLBoolean(true) + " WHERE ReservationID = " + sdhReservation.ReservationID;
                SdlDB.DBServer.SetDataSet1(sql);
            }
            else
            {
                MessageBox.Show(text, "Semper", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private static string loadSaltoCardID()
        {
            // The key is only read; creating it when missing needs rights to write under HKLM, so
            // without them it stays missing. A missing key or value falls back to "1".
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Semper\\LO" + SdlCache.ActiveVenueID, writable: false);
            if (registryKey == null)
            {
                try
                {
                    registryKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Semper\\LO" + SdlCache.ActiveVenueID);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (System.Security.SecurityException)
                {
                }
            }
            // A value stored as a number comes back as its decimal text through ToString.
            if (registryKey != null)
            {
                object value = registryKey.GetValue("SaltoCardID");
                registryKey.Close();
                if (value != null)
                {
                    return value.ToString();
                }
            }
            return "1";
        }

        /// <summary>
        /// Builds "STX|INFO|ETX", the status query sent ahead of every card message.
        /// </summary>
        private static string getInfoRequestText()
        {
            string text = "";
            List<string> list = new List<string>();
            list.Add("STX");
            list.Add("INFO");
            list.Add("ETX");
            for (int i = 0; i < list.Count; i++)
            {
                text += list[i];
                if (i + 1 != list.Count)
                {
                    text += "|";
                }
            }
            return text;
        }

        /// <summary>
        /// One connection carries both the INFO query and the card message, in that order, to the
        /// host and port taken from SdlCache.Interfaces. Each reply is taken from a single Receive
        /// into a 1024-byte buffer and compared as a whole ASCII string. The method returns "" if
        /// nothing was ever received and "X" after any exception. Otherwise it returns the last
        /// reply text.
        /// </summary>
        private static string sendDataToSocket(string pData, SdlVenueInfo pVenue)
        {
            string result = "";
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(SdlCache.Interfaces.KeyCardHostName, SdlCache.Interfaces.KeyCardPortNumber);
                bool infoAccepted = false;
                int attempts = 0;
                // The INFO request is repeated until the reply is exactly "6", at most three times;
                // otherwise no card is encoded and the last reply, such as a busy code, is what the
                // switch in CheckInGuest shows.
                do
                {
                    if (socket.Send(convertDataToBytes(getInfoRequestText())) > 0)
                    {
                        byte[] infoReply = new byte[1024];
                        int infoReceived = socket.Receive(infoReply);
                        if (infoReceived > 0)
                        {
                            result = Encoding.ASCII.GetString(infoReply, 0, infoReceived);
                            if (result == "6")
                            {
                                infoAccepted = true;
                            }
                        }
                    }
                }
                while (!infoAccepted && ++attempts < 3);
                // The card message is sent only after INFO was accepted. If this Send or Receive
                // yields nothing, result keeps the "6", which CheckInGuest treats as an unknown
                // error.
                if (infoAccepted && socket.Send(convertDataToBytes(pData)) > 0)
                {
                    byte[] dataReply = new byte[1024];
                    int dataReceived = socket.Receive(dataReply);
                    if (dataReceived > 0)
                    {
                        result = Encoding.ASCII.GetString(dataReply, 0, dataReceived);
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the log; the caller only sees "X".
                SdlDB.WriteLog(ex.ToString(), SdlDB.LogType.criticalerror);
                result = "X";
            }
            finally
            {
                // Shutdown is only for a connected socket; after a failed Connect it would throw
                // and skip Close.
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                socket.Close();
            }
            return result;
        }

        /// <summary>
        /// Both calls in this class pass a positive pLowerBits, so they never reach the text
        /// branch.
        /// </summary>
        private static byte createByte(int pUpperBits, int pLowerBits, string pLowerBitsText = "")
        {
            byte lowerBits = 0;
            if (pLowerBits > 0)
            {
                lowerBits = (byte)pLowerBits;
            }
            else
            {
                byte[] bytes = GetBytes(pLowerBitsText);
                lowerBits = ((bytes != null && bytes.Length != 0) ? bytes[0] : ((byte)0));
            }
            // The low nibble holds pLowerBits when it is positive, else the first byte of
            // pLowerBitsText's UTF-16 form; the high nibble holds pUpperBits. createByte(0, 3) gives
            // 0x03 and createByte(0, 2) gives 0x02.
            return (byte)(lowerBits | (pUpperBits << 4));
        }

        /// <summary>
        /// Turns "STX|INFO|ETX" into 0x02, the ASCII of "INFO", 0x03 and then a check byte. The
        /// "STX|" marker is dropped, and everything from "|ETX" on is replaced by 0x03. The XOR is
        /// taken over the text plus 0x03, and 0x02 is inserted afterwards so it stays out of the
        /// check. Here the check byte is 0x49^0x4E^0x46^0x4F^0x03 = 0x0D. A null or empty string
        /// yields no bytes.
        /// </summary>
        private static byte[] convertDataToBytes(string pData)
        {
            if (string.IsNullOrEmpty(pData))
            {
                return new byte[0];
            }
            List<byte> bytes = new List<byte>();
            List<byte> endBytes = new List<byte>();
            bool hasStartByte = false;
            if (pData.Contains("STX"))
            {
                hasStartByte = true;
                pData = pData.Replace("STX|", string.Empty);
            }
            if (pData.Contains("|ETX"))
            {
                pData = pData.Substring(0, pData.IndexOf("|ETX"));
                endBytes.Add(createByte(0, 3));
            }
            bytes.AddRange(Encoding.ASCII.GetBytes(pData));
            bytes.AddRange(endBytes);
            bytes.Add(GetBCC(bytes.ToArray()));
            if (hasStartByte)
            {
                bytes.Insert(0, createByte(0, 2));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Returns the XOR of every byte; null or empty input gives 0.
        /// </summary>
        private static byte GetBCC(byte[] inputStream)
        {
            byte bcc = 0;
            if (inputStream != null && inputStream.Length != 0)
            {
                for (int i = 0; i < inputStream.Length; i++)
                {
                    bcc = (byte)(bcc ^ inputStream[i]);
                }
            }
            return bcc;
        }

        /// <summary>
        /// Copies the string's UTF-16 code units in the machine's byte order, two bytes per char. A
        /// null string throws on str.Length.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * 2];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
