/*
 * SQLite table row linking a client to an item at a price, keyed by a string ID, carrying both
 * numeric ids, display names, a default price and an update status.
 */
using SQLite;

namespace DorsaRen
{
    public class ClientItem
    {
        [PrimaryKey]
        public string ID { get; set; }
        public decimal Price { get; set; }
        public int UpdateStatus { get; set; }

        public int clientid { get; set; }
        public int itemid { get; set; }

        public string clientname { get; set; }
        public string itemname { get; set; }
        public decimal DefaultPrice { get; set; }
        public ClientItem()
        { }
    }
}
