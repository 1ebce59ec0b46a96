using System;

namespace SdlBase.SemperWCF
{
    /// <summary>A booking; ETA and ETD are "HH:mm" texts, ProductID is the room.</summary>
    public class SdhReservation
    {
        public int ReservationID { get; set; }
        public int ProductID { get; set; }
        public string ETA { get; set; }
        public string ETD { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public bool KeyCardCreated { get; set; }
    }

    /// <summary>The signed-in user of the session.</summary>
    public class SdlUser : SdlUtils.SdlUser
    {
    }

    public class SdlVenueInfo
    {
    }

    /// <summary>Where the venue's outside systems are reached.</summary>
    public class SdlInterfaces
    {
        public string KeyCardHostName { get; set; }
        public int KeyCardPortNumber { get; set; }
    }
}
