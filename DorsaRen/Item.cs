/*
 * Item only carries data: two ID strings, a name, a description and a decimal default price.
 */
namespace DorsaRen
{
    public class Item
    {
        public string ID { get; set; }
        public string ItemID { get; set; }
        public string ItemName { get; set; }
        public string Description { get; set; }
        public decimal DefaultPrice { get; set; }
    }
}
